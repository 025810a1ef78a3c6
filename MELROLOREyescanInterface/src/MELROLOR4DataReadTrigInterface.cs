/*
 * Keeps one MELROLOR4 read model for the panel's lifetime and routes initialization, trigger XML
 * and saved setup through it. The GUI is rebuilt on every request and bound to that model. The
 * name string links the class to the factory lookup.
 */
using System.Xml;
using System.Windows.Controls;
using ZenriTia.LogicAnalyzer.ModuleSupport.Eyescan;

namespace MELROLOREyescanInterface
{
    /// <summary>
    /// Eyescan trigger panel for MELROLOR4 data reads. It pairs the shared read GUI with a MELROLOR4 model.
    /// </summary>
    public class MELROLOR4DataReadTrigInterface : IScanQualGUI
    {
        private MELROLOR4DataReadTrigModel _model;
        private DataReadTrigGUI _gui;

	    public MELROLOR4DataReadTrigInterface()
	    {
            // The model is created here once, so Initialize, LoadSetup and every GUI built later
            // all act on the same instance.
            _model = new MELROLOR4DataReadTrigModel();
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
                _gui = new DataReadTrigGUI();
                // Binding to the stored model rather than a fresh one lets a rebuilt GUI act on
                // settings already loaded or edited.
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
            // Returned both by TrigInterfaceName and to the factory, which matches it exactly,
            // case included.
            return "MELROLOR4 Data Read";
        }
    }
}
