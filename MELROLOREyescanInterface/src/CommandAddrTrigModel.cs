/*
 * Holds the chip-select choices for a CommandAddrTrig setup, saves them to and loads them from
 * XML, and turns them into a state-mode trigger document. ChipSelectCollection is the only state:
 * Initialize feeds it label XML, SaveSetup and LoadSetup round-trip it under a
 * MELROLORCommandAddrTrig root, and GetTrigger reads which chip selects are in scan. GetTrigger
 * loads a fixed one-step template and, when any chip select is in scan, replaces the
 * store-qualification Anything with CK0 high And-ed with the chip-select conditions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;

namespace MELROLOREyescanInterface
{
    public class CommandAddrTrigModel : INotifyPropertyChanged
    {
        //note that I have hardcoded first step to be the "active" step.
        //that could change in the future.
        private const string CommandAddrTrigTemplate = @"<Trigger Mode='State'>" +
                                                           @"<StoreQual Mode='Custom'><Event ParensNeeded='T'><Anything/></Event></StoreQual>" +
                                                           @"<Step Number='1'><If><Event ParensNeeded='F'><Anything /></Event><Occurrence Value='1' /><Action><Goto Step='1' /></Action></If></Step>" +
                                                       @"</Trigger>";
        /// <summary>
        /// Creating the collection here lets every other member use it without a null check, even
        /// before Initialize runs.
        /// </summary>
        public CommandAddrTrigModel()
        {
            ChipSelectCollection = new ChipSelectSelectionCollectionModel();
        }

        public ChipSelectSelectionCollectionModel ChipSelectCollection { get; set; }

        public void Initialize(string labelXML)
        {
            ChipSelectCollection.Initialize(labelXML);
        }

        /// <summary>
        /// Each read builds a new control bound to the same ChipSelectCollection, so two reads give
        /// two views that edit one model.
        /// </summary>
        public ChipSelectSelectionCollectionGUI ChipSelectSelectionCollectionGUI
        {
            get {
                ChipSelectSelectionCollectionGUI csscgui = new ChipSelectSelectionCollectionGUI();
                csscgui.BindToModel(ChipSelectCollection); 
                return csscgui;
            }
        }

        /// <summary>
        /// Returns the XmlDocument. LoadSetup only accepts the element named MELROLORCommandAddrTrig, so
        /// pass the DocumentElement back.
        /// </summary>
        public XmlNode SaveSetup()
        {
            //writing and reading is not ideal.  better to make a list of things to write out, and then write then all out, less
            //duplication of string tag names, etc.

            XmlDocument commandAddrTrigDoc = new XmlDocument();
            // AppendChild on the document's navigator returns a writer whose output becomes nodes
            // of commandAddrTrigDoc, so no XML string is produced or parsed.
            System.Xml.XPath.XPathNavigator rootNav = commandAddrTrigDoc.CreateNavigator();

            using (XmlWriter writer = rootNav.AppendChild())
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("MELROLORCommandAddrTrig");
                {
                    ChipSelectCollection.Write(writer);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                // Closing the writer commits what it wrote into the document, which has to happen
                // before the document is returned.
                writer.Close();
            }
            return commandAddrTrigDoc;
        }

        /// <summary>
        /// Anything other than an element named MELROLORCommandAddrTrig is ignored without error,
        /// including the XmlDocument itself, whose Name is #document; the current selection then
        /// stays as it was.
        /// </summary>
        public void LoadSetup(XmlNode xmlNode)
        {
            if (xmlNode == null)
                return;

            if (xmlNode.Name != "MELROLORCommandAddrTrig")
                return;

            ChipSelectCollection.Read(xmlNode);
        }

        /// <summary>
        /// Parses the template fresh on every call, so each result is an independent document. With
        /// no chip select in scan it is returned untouched, leaving the store qualification as
        /// Anything.
        /// </summary>
        public XmlNode GetTrigger()
        {
            XmlDocument commandAddrTrigDoc = new XmlDocument();
            commandAddrTrigDoc.LoadXml(CommandAddrTrigTemplate);

            int numChipSelectsInScan = ChipSelectCollection.NumChipSelectsInScan;
            if (numChipSelectsInScan > 0)
            {
                // These lookups follow the template's fixed shape; each early return hands back
                // the document unchanged.
                XmlNode rootNode = commandAddrTrigDoc.SelectSingleNode("Trigger");
                if (rootNode == null)
                    return commandAddrTrigDoc;

                XmlNode storeQualNode = rootNode.SelectSingleNode("StoreQual");
                if (storeQualNode == null)
                    return commandAddrTrigDoc;

                XmlNode eventNode = storeQualNode.SelectSingleNode("Event");
                if (eventNode == null)
                    return commandAddrTrigDoc;

                XmlNode anythingNode = eventNode.SelectSingleNode("Anything");
                if (anythingNode != null)
                    eventNode.RemoveChild(anythingNode);

                // The outer And always starts with CK0 bit 0 high; exactly one chip-select term is
                // appended after it below.
                XmlElement andNode = commandAddrTrigDoc.CreateElement("And");
                eventNode.AppendChild(andNode);

                XmlElement ckActiveNode = commandAddrTrigDoc.CreateElement("BusSignal");
                ckActiveNode.SetAttribute("Name", "CK0");
                ckActiveNode.SetAttribute("Bit", "0");
                ckActiveNode.SetAttribute("Operator", "High");
                andNode.AppendChild(ckActiveNode);

                List<XmlElement> chipSelectElements = new List<XmlElement>();
                // The Or building below indexes the first entries directly, so this list must
                // agree with NumChipSelectsInScan and hold at least one entry.
                List<ChipSelectSelectionModel> chipSelectsInScan = ChipSelectCollection.GetChipSelectsInScan();
                foreach (ChipSelectSelectionModel chipSelect in chipSelectsInScan)
                {

                    XmlElement csActiveNode = commandAddrTrigDoc.CreateElement("BusSignal");
                    csActiveNode.SetAttribute("Name", "CS#");
                    csActiveNode.SetAttribute("Bit", chipSelect.ChipSelectNum.ToString());
                    csActiveNode.SetAttribute("Operator", "Low");

                    // ClockEnableSelection 0 means no clock enable is needed and the CS# term
                    // stands alone; any other value n adds CKE bit n-1 high in a nested And, e.g.
                    // selection 2 gives Bit='1'.
                    if (chipSelect.ClockEnableSelection == 0)
                    {
                        chipSelectElements.Add(csActiveNode);
                    }
                    else
                    {
                        XmlElement ecActiveNode = commandAddrTrigDoc.CreateElement("BusSignal");
                        ecActiveNode.SetAttribute("Name", "CKE");
                        int clockEnableBit = chipSelect.ClockEnableSelection - 1;
                        ecActiveNode.SetAttribute("Bit", clockEnableBit.ToString());
                        ecActiveNode.SetAttribute("Operator", "High");

                        XmlElement andNode2 = commandAddrTrigDoc.CreateElement("And");
                        andNode2.AppendChild(csActiveNode);
                        andNode2.AppendChild(ecActiveNode);

                        chipSelectElements.Add(andNode2);
                    }
                }

                // A single term is appended directly, so no Or with one child is produced.
                if (chipSelectElements.Count == 1)
                {
                    andNode.AppendChild(chipSelectElements[0]);
                    return commandAddrTrigDoc;
                }

                // Two or more terms form a left-nested chain of two-child Ors: three terms give
                // Or(Or(t0, t1), t2), four give Or(Or(Or(t0, t1), t2), t3).
                XmlElement chipSelectConditionElement = commandAddrTrigDoc.CreateElement("Or");
                chipSelectConditionElement.AppendChild(chipSelectElements[0]);
                chipSelectConditionElement.AppendChild(chipSelectElements[1]);

                for (int i = 2; i < chipSelectElements.Count; i++)
                {
                    XmlElement newChipSelectConditionElement = commandAddrTrigDoc.CreateElement("Or");
                    newChipSelectConditionElement.AppendChild(chipSelectConditionElement);
                    newChipSelectConditionElement.AppendChild(chipSelectElements[i]);
                    chipSelectConditionElement = newChipSelectConditionElement;
                }
                andNode.AppendChild(chipSelectConditionElement);
            }

            return commandAddrTrigDoc;
        }


        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string strPropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
        }
    }
}
