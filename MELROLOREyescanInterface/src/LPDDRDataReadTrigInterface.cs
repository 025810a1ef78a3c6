/*
 * Defines an LPDDR read trigger model by giving a shared base class three fixed strings, plus a
 * panel that wraps that model for IScanQualGUI. The panel owns one model from construction and
 * forwards initialization, trigger output and save/load to it. On request it builds a read GUI
 * bound to that model.
 */
using System.Xml;
using System.Windows.Controls;
using ZenriTia.LogicAnalyzer.ModuleSupport.Eyescan;

namespace MELROLOREyescanInterface
{
    public class LPDDRDataReadTrigModel : DataTrigModelBase
    {
        /// <summary>
        /// These overrides are the only LPDDR-specific part of the model; everything else comes
        /// from DataTrigModelBase.
        /// </summary>
        protected override string CommandValue { get => "ha"; }
        protected override string CommandSymbolName { get => "Read"; }
        protected override string TopLevelPersistenceElementName { get => "LPDDRDataReadTrig"; }
    }

    public class LPDDRDataReadTrigInterface : IScanQualGUI
    {
        private LPDDRDataReadTrigModel _model;
        private DataReadTrigGUI _gui;

	    public LPDDRDataReadTrigInterface()
	    {
            _model = new LPDDRDataReadTrigModel();
        }

	    public string TrigInterfaceName
	    {
		    get
		    {
			    return GetTrigInterfaceNameStatic();
		    }
	    }

        public UserControl TrigInterface
	    {
		    get
		    {
                // Every access creates a new read GUI bound to the same model, replacing the one
                // held in _gui.
                _gui = new DataReadTrigGUI();
                _gui.BindToModel(_model);
                return _gui;
            }
	    }

        public XmlNode XMLTrigger
	    {
		    get
		    {
                return _model.GetTrigger();
            }
	    }

	    public int UnitIntervalValue
	    {
		    get; set;
	    }

	    public void Initialize(string labelXML)
	    {
            _model.Initialize(labelXML);
        }

	    public XmlNode SaveSetup()
	    {
            return _model.SaveSetup();
        }

	    public void LoadSetup(XmlNode xmlNode)
	    {
            _model.LoadSetup(xmlNode);
        }

        public static string GetTrigInterfaceNameStatic()
        {
            // Must stay distinct from every other panel name, because the factory returns the
            // first class whose name matches.
            return "LPDDR Data Read";
        }
    }
}
