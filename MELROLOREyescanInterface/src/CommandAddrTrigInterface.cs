/*
 * Adapts a command/address trigger model to the IScanQualGUI contract. The constructor creates one
 * model, and every member forwards initialization, trigger XML and save/load to it. The panel is
 * built on request and bound to that model, so each new panel works on the same model state.
 */
using System.Xml;
using System.Windows.Controls;
using ZenriTia.LogicAnalyzer.ModuleSupport.Eyescan;


namespace MELROLOREyescanInterface
{
    /// <summary>
    /// Trigger panel for command/address capture. One name covers both MELROLOR and LPDDR.
    /// </summary>
    public class CommandAddrTrigInterface : IScanQualGUI
    {
        private CommandAddrTrigModel _model;
        private CommandAddrTrigGUI _gui;

        public CommandAddrTrigInterface()
        {
            _model = new CommandAddrTrigModel();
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
                // Each read of this property builds a new GUI bound to the same model, and _gui
                // keeps only the latest one.
                _gui = new CommandAddrTrigGUI();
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
            // The factory compares requested names against this exact string, so editing it
            // changes which name selects this panel.
            return "MELROLOR/LPDDR Command/Address";
        }
    }
}
