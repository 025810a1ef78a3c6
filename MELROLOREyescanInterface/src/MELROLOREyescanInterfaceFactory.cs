/*
 * Maps a requested trigger interface name to a new instance of the panel class whose static name
 * matches, or to null. For example, "LPDDR Data Read" yields a new LPDDRDataReadTrigInterface.
 */
using ZenriTia.LogicAnalyzer.ModuleSupport.Eyescan;

namespace MELROLOREyescanInterface
{
    public class MELROLOREyescanInterfaceFactory : IScanQualGUIFactory
    {
        public IScanQualGUI GetScanQualInterface(string interfaceName)
        {
            // Names are compared with string ==, which is exact and case-sensitive. Checks run in
            // order, so if two classes ever shared a name the earlier branch would win. A new
            // panel is returned on every call. Any unmatched name, including null, yields null, so
            // callers must check the result.
            if (interfaceName == ChipSelectTrigInterface.GetTrigInterfaceNameStatic())
                return new ChipSelectTrigInterface();
            else if (interfaceName == CommandAddrTrigInterface.GetTrigInterfaceNameStatic())
                return new CommandAddrTrigInterface();
            else if (interfaceName == DataReadTrigInterface.GetTrigInterfaceNameStatic())
                return new DataReadTrigInterface();
            else if (interfaceName == DataWriteTrigInterface.GetTrigInterfaceNameStatic())
                return new DataWriteTrigInterface();
            else if (interfaceName == LPDDRDataReadTrigInterface.GetTrigInterfaceNameStatic())
                return new LPDDRDataReadTrigInterface();
            else if (interfaceName == LPDDRDataWriteTrigInterface.GetTrigInterfaceNameStatic())
                return new LPDDRDataWriteTrigInterface();
            else if (interfaceName == MELROLOR4DataReadTrigInterface.GetTrigInterfaceNameStatic())
                return new MELROLOR4DataReadTrigInterface();
            else if (interfaceName == MELROLOR4DataWriteTrigInterface.GetTrigInterfaceNameStatic())
                return new MELROLOR4DataWriteTrigInterface();
            else
                return null;
        }
    }
}
