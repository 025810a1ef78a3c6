/*
 * Holds one bit of a logic-analyzer label: either an empty placeholder, or a signal index on a bus
 * with an instance number and an option to fall back to an empty bit. InitFromXML fills it from a
 * bit element, and GetBitAssignedChannel resolves its channel through the connections object.
 * GetBitName and GetBitNameElement supply the name used in messages and output XML.
 */
using System;
using System.Linq;
using System.Xml;
using System.Windows.Forms;

namespace VeldaTro
{
    public class LALabelBitDefinition
    {
        public LALabelBitDefinition()
        {
            IsEmptyBit = false;
            BitName = "";
            Signal = null;
            InstanceNumberOfSignal = 0;
            SubstituteEmptyBitIfNotMapped = false;
        }

        public LALabelBitDefinition(MELROLORSignalAssignment signal, int instanceNum)
        {
            IsEmptyBit = false;
            Signal = signal;
            BitName = "";
            InstanceNumberOfSignal = instanceNum;
            SubstituteEmptyBitIfNotMapped = false;
        }

        public bool IsEmptyBit
        {
            get;
            set;
        }

        public string BitName
        {
            get;
            set;
        }

        public MELROLORSignalAssignment Signal
        {
            get;
            set;
        }

        public int InstanceNumberOfSignal
        {
            get;
            set;
        }

        public bool SubstituteEmptyBitIfNotMapped
        {
            get;
            set;
        }

        /// <summary>
        /// Returns false if MELROLORBusEnum or SignalIndex is missing, the bus name is unknown, or
        /// the index lies outside 0 to MaxWidth - 1; fields set before that point keep their new
        /// values. Each value is read from the last child of its element, and Convert.ToInt32
        /// throws on text that is not a number.
        /// </summary>
        public bool InitFromXML(XmlNode xmlBitNode)
        {
            XmlNode emptyNode = xmlBitNode.SelectSingleNode("Empty");
            // An Empty element overrides the rest of the node and clears the name and signal.
            if (emptyNode != null)
            {
                IsEmptyBit = true;
                BitName = null;
                Signal = null;
                return true;
            }

            IsEmptyBit = false;
            XmlNode busEnumNode = xmlBitNode.SelectSingleNode("MELROLORBusEnum");
            if (busEnumNode == null)
            {
                return false;
            }
            MELROLORBusDefinition melrolorBus = MELROLORSignalMgr.Instance.GetBusFromName(busEnumNode.LastChild.InnerText);
            if (melrolorBus == null)
            {
                return false;
            }

            XmlNode sigIndexNode = xmlBitNode.SelectSingleNode("SignalIndex");
            if(sigIndexNode == null)
            {
                return false;
            }
            Int32 sigIndex = Convert.ToInt32(sigIndexNode.LastChild.InnerText);
            if(sigIndex < 0 || sigIndex >= melrolorBus.MaxWidth)
            {
                return false;
            }
            Signal = new MELROLORSignalAssignment(melrolorBus, sigIndex);

            XmlNode nameNode = xmlBitNode.SelectSingleNode("BitName");
            if (nameNode != null)
            {
                BitName = nameNode.LastChild.InnerText;
            }

            XmlNode instNode = xmlBitNode.SelectSingleNode("InstanceNum");
            if(instNode != null)
            {
                InstanceNumberOfSignal = Convert.ToInt32(instNode.LastChild.InnerText);
            }

            XmlNode subEmptyBitNode = xmlBitNode.SelectSingleNode("SubstituteEmptyBitIfNotMapped");
            // Only the presence of this element counts; its content is ignored.
            if (subEmptyBitNode != null)
            {
                SubstituteEmptyBitIfNotMapped = true;
            }
            else
            {
                SubstituteEmptyBitIfNotMapped = false;
            }
            return true;
        }

        /// <summary>
        /// An empty bit, or an unmapped signal with substitution turned on, takes the empty-bit
        /// channel for emptyBitIndex and sets isEmptyBit to true. Otherwise the mapped channel is
        /// returned, which is null when the signal is unmapped and substitution is off.
        /// </summary>
        public string GetBitAssignedChannel(LAAllConnections connections, Int32 emptyBitIndex, out bool isEmptyBit)
        {
            if (IsEmptyBit)
            {
                isEmptyBit = true;
                return connections.GetAssignedChannelStringForEmptyBit(emptyBitIndex);
            }
            string channel = connections.GetAssignedChannelStringForBit(Signal, InstanceNumberOfSignal);
            if (channel == null && SubstituteEmptyBitIfNotMapped)
            {
                isEmptyBit = true;
                return connections.GetAssignedChannelStringForEmptyBit(emptyBitIndex);
            }
            isEmptyBit = false;
            return channel;
        }

        /// <summary>
        /// Builds a Name element whose Index attribute is bitNumInLabel and whose text is the bit
        /// name; CreateElement does not attach it, so the caller must insert it into the document.
        /// </summary>
        public XmlNode GetBitNameElement(XmlDocument document, Int32 bitNumInLabel)
        {
            XmlElement nameNode = document.CreateElement("Name");
            XmlAttribute attrNode = document.CreateAttribute("Index");
            attrNode.Value = bitNumInLabel.ToString();
            nameNode.Attributes.Append(attrNode);
            nameNode.InnerText = GetBitName();
            return nameNode;
        }

        /// <summary>
        /// Empty bits read N/A; otherwise an explicit BitName is used, and the signal's own name
        /// stands in when BitName is null or empty.
        /// </summary>
        public string GetBitName()
        {
            if (IsEmptyBit)
            {
                return "N/A";
            }
            if (String.IsNullOrEmpty(BitName))
            {
                return Signal.Name;
            }
            return BitName;
        }
    }

}
