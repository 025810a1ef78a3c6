using System.Text;
using System.Xml;

namespace VeldaTro
{
    /// <summary>
    /// An XmlTextWriter that writes no XML declaration, as the analyzer's configuration files have
    /// none.
    /// </summary>
    public class XmlNoDeclarationTextWriter : XmlTextWriter
    {
        public XmlNoDeclarationTextWriter(string filename, Encoding encoding)
            : base(filename, encoding)
        {
        }

        public override void WriteStartDocument()
        {
        }

        public override void WriteStartDocument(bool standalone)
        {
        }
    }
}
