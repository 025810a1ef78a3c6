/*
 * Keeps a set of clock-enable selections for a chip-select trigger, persists them as XML and turns
 * them into a trigger definition. Initialize, Read and Write are delegated to the
 * ClockEnableCollection. SaveSetup wraps that collection's output in a MELROLORChipSelectTrig
 * root, and LoadSetup reads it back only from that element. GetTrigger starts from a fixed
 * template. When any clock enables are active, it replaces the store qualifier's Anything
 * condition with one CKE High bus-signal test per active enable, combined through And elements.
 * The GUI property hands out new controls bound to the same collection.
 */
#region Using
using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
#endregion

namespace MELROLOREyescanInterface
{
    public class ChipSelectTrigModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Template for a State-mode trigger. Its store qualifier accepts anything, and its single
        /// step goes back to step 1 on any event occurring once. GetTrigger edits only the event
        /// inside StoreQual.
        /// </summary>
        private const string ChipSelectTrigTemplate = "<Trigger Mode='State'><StoreQual Mode='Custom'><Event ParensNeeded='T'><Anything/></Event></StoreQual><Step Number='1'><If><Event ParensNeeded='F'><Anything /></Event><Occurrence Value='1' /><Action><Goto Step='1' /></Action></If></Step></Trigger>";
        public ChipSelectTrigModel()
        {
            this.ClockEnableCollection = new ClockEnableSelectionCollectionModel();
        }

        public ClockEnableSelectionCollectionModel ClockEnableCollection { get; set; }
        
        public void Initialize(string labelXML)
        {
            this.ClockEnableCollection.Initialize(labelXML);
        }
        
        /// <summary>
        /// Every read builds a new control bound to the same collection, so all controls obtained
        /// this way edit shared state.
        /// </summary>
        public ClockEnableSelectionCollectionGUI ClockEnableSelectionCollectionGUI
        {
            get
            {
                ClockEnableSelectionCollectionGUI collectionGUI = new ClockEnableSelectionCollectionGUI();
                collectionGUI.BindToModel(this.ClockEnableCollection);
                return collectionGUI;
            }
        }

        #region Save/Restore Setup
        /// <summary>
        /// Returns the whole document. Its root element is MELROLORChipSelectTrig.
        /// </summary>
        public virtual XmlNode SaveSetup()
        {
            XmlDocument xmlDoc = new XmlDocument();
            XPathNavigator nav = xmlDoc.CreateNavigator();
            // The writer appends directly into xmlDoc through the navigator, and its content is
            // committed when the writer is closed, before the document is returned.
            using (XmlWriter xmlWriter = nav.AppendChild())
            {
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("MELROLORChipSelectTrig");

                this.ClockEnableCollection.Write(xmlWriter);

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
                xmlWriter.Flush();
                xmlWriter.Close();
            }
            return xmlDoc;
        }

        /// <summary>
        /// Only a node named MELROLORChipSelectTrig is read. Null, any other element, or a whole
        /// document (named "#document") leaves the settings unchanged.
        /// </summary>
        public virtual void LoadSetup(XmlNode xmlNode)
        {
            if (xmlNode == null)
            {
                return;
            }
            else if (xmlNode.Name != "MELROLORChipSelectTrig")
            {
                return;
            }

            // SaveSetup returns the whole document, so to restore from it, pass that document's
            // DocumentElement here.
            this.ClockEnableCollection.Read(xmlNode);
        }
        #endregion

        #region Trigger Mapping Methods
        public XmlNode GetTrigger()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(ChipSelectTrigTemplate);

            int numActiveClkEnables = this.ClockEnableCollection.NumActiveClockEnables;
            // With no active enables, the template is returned unchanged.
            if (numActiveClkEnables > 0)
            {
                 XmlNode trigger = doc.SelectSingleNode("Trigger");
                 // Each missing node ends the edit early and returns the template as loaded.
                 if (trigger == null) return doc;

                 XmlNode storeQual = trigger.SelectSingleNode("StoreQual");
                 if (storeQual == null) return doc;

                 XmlNode eventNode = storeQual.SelectSingleNode("Event");
                 if (eventNode == null) return doc;
                 XmlNode anythingNode = eventNode.SelectSingleNode("Anything");
                 if (anythingNode != null)
                 {
                     eventNode.RemoveChild(anythingNode);
                 }

                List<XmlNode> toAppend = new List<XmlNode>();
                List<ClockEnableSelectionModel> activeClkEnable = this.ClockEnableCollection.GetActiveClockEnables();
                foreach (ClockEnableSelectionModel model in activeClkEnable)
                {
                    XmlElement clockEnableNode = doc.CreateElement("BusSignal");
                    clockEnableNode.SetAttribute("Name", "CKE");
                    clockEnableNode.SetAttribute("Bit", model.ClockEnableNum.ToString());
                    clockEnableNode.SetAttribute("Operator", "High");
                    toAppend.Add(clockEnableNode);
                }

                // One active enable, for example bit 2, gives an Event holding a single BusSignal
                // with Name CKE, Bit 2 and Operator High.
                if (toAppend.Count == 1)
                {
                    eventNode.AppendChild(toAppend[0]);
                    return doc;
                }
                else 
                {
                    // Builds a left-nested chain. For bits 0, 1 and 3 the result is And(And(CKE0,
                    // CKE1), CKE3), so all selected enables must be high.
                    XmlElement andNode = doc.CreateElement("And");
                    andNode.AppendChild(toAppend[0]);
                    andNode.AppendChild(toAppend[1]);

                    for (int i = 2; i < toAppend.Count; i++) 
                    {
                        XmlElement newAndNode = doc.CreateElement("And");
                        newAndNode.AppendChild(andNode);
                        newAndNode.AppendChild(toAppend[i]);
                        andNode = newAndNode;
                    }
                    eventNode.AppendChild(andNode);
                }
            }
            return doc;
        }
        #endregion

        #region Property Change Notification
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string strPropertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
            }
        }
        #endregion
    }
}
