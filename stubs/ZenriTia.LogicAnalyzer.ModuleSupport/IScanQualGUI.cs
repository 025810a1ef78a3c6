// Stand-in for the logic analyzer application's module-support interfaces, which the host
// application hands to its eye-scan plug-ins. Only the members the plug-in implements are here.
using System.Windows.Controls;
using System.Xml;

namespace ZenriTia.LogicAnalyzer.ModuleSupport.Eyescan
{
    /// <summary>
    /// One eye-scan trigger interface: its panel, its trigger XML and its saved setup.
    /// </summary>
    public interface IScanQualGUI
    {
        string TrigInterfaceName { get; }
        UserControl TrigInterface { get; }
        XmlNode XMLTrigger { get; }
        int UnitIntervalValue { get; set; }
        void Initialize(string labelXML);
        XmlNode SaveSetup();
        void LoadSetup(XmlNode xmlNode);
    }

    /// <summary>
    /// Hands the host a trigger interface by its display name, or null for an unknown name.
    /// </summary>
    public interface IScanQualGUIFactory
    {
        IScanQualGUI GetScanQualInterface(string interfaceName);
    }
}
