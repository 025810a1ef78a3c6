using System.Xml;

namespace VeldaTro
{
    /// <summary>
    /// One pin of a footprint. A PinCollection saves it as a Pin element around its PinConnection.
    /// </summary>
    public class Pin : PinConnection
    {
        // Used by PinCollection.LoadSetup, which then reads the pin from the file.
        public Pin()
        {
        }

        // Copy constructor
        public Pin(Pin pinToCopy)
            : base(pinToCopy)
        {
        }

        // A footprint's pin is a logic analyzer channel: the given pod and bit, with no signal yet.
        public Pin(string name, int pod, int bit)
            : base(name, pod, bit)
        {
        }

        public new void SaveSetup(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("Pin");
            base.SaveSetup(xmlWriter);
            xmlWriter.WriteEndElement();
        }
    }
}
