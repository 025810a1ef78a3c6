/*
 * Wraps an LPDDR write trigger model behind the IScanQualGUI contract. The constructor creates the
 * model once, and each member forwards initialization, trigger output and persistence to it. The
 * visible panel is a write GUI built on demand against that same model.
 */
using System.Xml;
using System.Windows.Controls;
using ZenriTia.LogicAnalyzer.ModuleSupport.Eyescan;

namespace MELROLOREyescanInterface
{
    public class LPDDRDataWriteTrigInterface : IScanQualGUI
    {
        private LPDDRDataWriteTrigModel _model;
        private DataWriteTrigGUI _gui;

	    public LPDDRDataWriteTrigInterface()
	    {
            _model = new LPDDRDataWriteTrigModel();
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
                // Each read creates a new GUI, binds it to the one model and overwrites _gui.
                _gui = new DataWriteTrigGUI();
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
            // The factory selects this panel only when asked for exactly this string.
            return "LPDDR Data Write";
        }
    }
}
