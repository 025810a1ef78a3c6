/*
 * Static entry that hands the host a MELROLOR eyescan factory; both overloads return a separate
 * new instance on each call.
 */
using System.Xml;

namespace MELROLOREyescanInterface
{
    public class MELROLOREyescanInterface
    {
        public static MELROLOREyescanInterfaceFactory CreateEyescanInterfaceFactory()
        {
            return new MELROLOREyescanInterfaceFactory();
        }

        public static MELROLOREyescanInterfaceFactory CreateEyescanInterfaceFactory(XmlDocument mainAppInfo)
        {
            return new MELROLOREyescanInterfaceFactory();
        }
    }
}
