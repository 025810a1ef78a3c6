using System;
using System.Collections.Generic;
using System.Xml;

namespace VeldaTro
{
    /// <summary>
    /// One analyzer label (bus/signal) from the label definition file: its name and its bits, in
    /// label order.
    /// </summary>
    public class LALabelDefinition
    {
        private readonly List<LALabelBitDefinition> _bits = new List<LALabelBitDefinition>();

        public LALabelDefinition()
        {
            LabelName = "";
        }

        public string LabelName { get; private set; }

        /// <summary>
        /// Reads LabelName and the Bit children. A missing name or a bit that cannot be read (for
        /// example a bus the current bus type lacks) is logged as an error and gives false.
        /// </summary>
        public bool InitFromXML(XmlNode labelNode)
        {
            XmlNode labelNameNode = labelNode.SelectSingleNode("LabelName");
            if (labelNameNode == null)
            {
                ConfigCreatorErrorLogger.Instance.AddError("A label in the label definition file has no 'LabelName'.");
                return false;
            }
            LabelName = labelNameNode.InnerText;

            foreach (XmlNode bitNode in labelNode.SelectNodes("Bit"))
            {
                LALabelBitDefinition bit = new LALabelBitDefinition();
                if (!bit.InitFromXML(bitNode))
                {
                    ConfigCreatorErrorLogger.Instance.AddError("Bit " + _bits.Count + " of label " + LabelName + " in the label definition file could not be read for this bus type.");
                    return false;
                }
                _bits.Add(bit);
            }
            return true;
        }

        /// <summary>
        /// Builds the label's BusSignal, e.g. Name="DQ" Source="Pod 1[0], Pod 1[1]", with a Name
        /// element per mapped bit. Bits that found no channel are reported to the error logger; a
        /// label with no channel at all gives null.
        /// </summary>
        public XmlNode GetConfigLabelXML(XmlDocument document, LAAllConnections connections)
        {
            XmlElement busSignalElement = document.CreateElement("BusSignal");
            List<string> channels = new List<string>();
            List<LALabelBitDefinition> unmappedBits = new List<LALabelBitDefinition>();
            Int32 emptyBitIndex = 0;

            foreach (LALabelBitDefinition bit in _bits)
            {
                bool isEmptyBit;
                string channel = bit.GetBitAssignedChannel(connections, emptyBitIndex, out isEmptyBit);
                if (isEmptyBit)
                {
                    emptyBitIndex++;
                }
                if (channel == null)
                {
                    // The logger files each unmapped bit under its signal's bus, so a plain empty
                    // bit (no signal) has nowhere to go.
                    if (bit.Signal != null)
                    {
                        unmappedBits.Add(bit);
                    }
                    continue;
                }
                busSignalElement.AppendChild(bit.GetBitNameElement(document, channels.Count));
                channels.Add(channel);
            }

            if (channels.Count == 0)
            {
                ConfigCreatorErrorLogger.Instance.AddLabelNotCreatedMessage("Bus/signal " + LabelName + " was not created: none of its bits is connected to a logic analyzer channel.");
                return null;
            }

            ConfigCreatorErrorLogger.Instance.AddBitMappingInfo(this, unmappedBits);
            busSignalElement.SetAttribute("Name", LabelName);
            busSignalElement.SetAttribute("Source", String.Join(", ", channels));
            return busSignalElement;
        }
    }
}
