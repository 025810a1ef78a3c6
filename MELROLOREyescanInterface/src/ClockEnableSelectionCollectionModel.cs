/*
 * Keeps one clock-enable entry for each bit of the "CKE" label and tracks which entries are marked
 * active. Initialize parses a labels XML string and sets NumClockEnables to that label's bit
 * count, which rebuilds the collection as inactive entries numbered from 0. Read applies saved
 * "ClockEnable" elements to the existing entries by position, so it only restores anything after
 * the count has been set, for example by Initialize. Write emits one "ClockEnable" element per
 * entry in collection order, the same order Read matches against. NumActiveClockEnables and
 * GetActiveClockEnables both scan the current collection for entries flagged active.
 */
namespace MELROLOREyescanInterface
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Xml;

    //***************************************************************
    public class ClockEnableSelectionCollectionModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing count for NumClockEnables; changing it through the property discards the current
        /// entries and builds new ones.
        /// </summary>
        private int _numClockEnables;

        //===========================================================
        public ClockEnableSelectionCollectionModel()
        {
            ClockEnableCollection = new ObservableCollection<ClockEnableSelectionModel>();
            // This is a no-op because the field already holds 0 and the setter ignores equal
            // values, so the empty collection from the line above is what remains.
            NumClockEnables = 0;
        }

        //===========================================================
        public ObservableCollection<ClockEnableSelectionModel> ClockEnableCollection { get; set; }

        //===========================================================
        public int NumClockEnables
        {
            get
            {
                return _numClockEnables;
            }
            set
            {
                // An equal count keeps the existing entries and their active flags; any other
                // count replaces them all. For example, going from 4 to 4 keeps the selections,
                // but going from 4 to 8 gives eight fresh inactive entries.
                if (_numClockEnables != value)
                {
                    _numClockEnables = value;
                    //Initiailize the ClockEnable collection
                    ClockEnableCollection = new ObservableCollection<ClockEnableSelectionModel>();
                    // A zero or negative count skips this loop and leaves the collection empty.
                    for (int i = 0; i < _numClockEnables; i++)
                    {
                        ClockEnableSelectionModel ClockEnableSelect = new ClockEnableSelectionModel(i);
                        ClockEnableCollection.Add(ClockEnableSelect);
                    }
                    OnPropertyChanged("NumClockEnables");
                }
            }
        }

        //===========================================================
        public int NumActiveClockEnables
        {
            get
            {
                int count = 0;
                // The count is recomputed on every get, and no change notification is raised for
                // it when a flag changes.
                foreach (ClockEnableSelectionModel ClockEnableSelect in ClockEnableCollection)
                {
                    if (ClockEnableSelect.ClockEnableActive) count++;
                }
                return count;
            }
        }

        //===========================================================
        // Parses the labels XML to populate the ClockEnable Collection
        //===========================================================
        public void Initialize(string labelXML)
        {
            StringReader xmlStringReader = new StringReader(labelXML);
            XmlDocument xmlDoc = new XmlDocument();
            // Load throws an XmlException if the string is not well-formed XML.
            xmlDoc.Load(xmlStringReader);
            // The root element must be named Labels; otherwise labelsNode is null and the next
            // call throws a NullReferenceException.
            XmlNode labelsNode = xmlDoc.SelectSingleNode("Labels");
            // Parse Labels
            XmlNodeList labelNodeList = labelsNode.SelectNodes("Label");
            for (int labelIndex = 0; labelIndex < labelNodeList.Count; labelIndex++)
            {
                // Check if this is the right label
                XmlNode labelNode = labelNodeList.Item(labelIndex);
                XmlNode labelNameNode = labelNode.SelectSingleNode("LabelName");
                // The name is the text of the last child of LabelName, so an empty LabelName
                // element, which has no child, throws here.
                string labelName = labelNameNode.LastChild.InnerText;

                // Every label is visited, so if several are named CKE the last one's bit count
                // wins. If none is named CKE, the count and collection are left as they were.
                if (labelName == "CKE")
                {
                    NumClockEnables = GetNumBitsInLabel(labelNode);
                }
            }
            xmlStringReader.Close();
        }

        //===========================================================
        public List<ClockEnableSelectionModel> GetActiveClockEnables()
        {
            // The list holds the same entry objects as the collection, so changing a flag on a
            // returned item changes the collection too.
            List<ClockEnableSelectionModel> list = new List<ClockEnableSelectionModel>();
            foreach (ClockEnableSelectionModel ClockEnableSelect in ClockEnableCollection)
            {
                if (ClockEnableSelect.ClockEnableActive)
                {
                    list.Add(ClockEnableSelect);
                }
            }
            return list;
        }

        //===========================================================
        private int GetNumBitsInLabel(XmlNode labelNode)
        {
            // Only direct Bit children are counted; for example, three Bit elements give clock
            // enables 0 to 2.
            XmlNodeList bitNodeList = labelNode.SelectNodes("Bit");

            return bitNodeList.Count;
        }


        #region Serialization
        //===========================================================
        public void Write(XmlWriter xmlWriter)
        {
            // No wrapper element is written, so the caller's open element becomes the parent that
            // Read later searches for ClockEnable children.
            foreach (ClockEnableSelectionModel ClockEnableSelect in ClockEnableCollection)
            {
                xmlWriter.WriteStartElement("ClockEnable");
                ClockEnableSelect.Write(xmlWriter);
                xmlWriter.WriteEndElement();
            }
        }

        //===========================================================
        public void Read(XmlNode rootNode)
        {
            XmlNodeList ClockEnableNodeList = rootNode.SelectNodes("ClockEnable");

            if (ClockEnableNodeList == null) return;
            // If there are no saved ClockEnable elements, every active flag is left unchanged.
            if (ClockEnableNodeList.Count == 0) return;

            // Entries are matched by position up to the smaller count. With 8 entries and 5 saved
            // elements, only entries 0 to 4 are updated; with 4 entries and 6 saved elements, the
            // last two elements are ignored.
            int reduceSize = ClockEnableCollection.Count;
            if (reduceSize > ClockEnableNodeList.Count) reduceSize = ClockEnableNodeList.Count;

            // Reduce the ClockEnable setups into the overall setups for this device
            for (int i = 0; i < reduceSize; i++)
            {
                ClockEnableSelectionModel ClockEnableSelectModel = ClockEnableCollection[i];
                XmlNode ClockEnableNode = ClockEnableNodeList[i];
                ClockEnableSelectModel.Read(ClockEnableNode);
            }
        }
        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        //===========================================================
        private void OnPropertyChanged(string strPropertyName)
        {
            // In this class the event is raised only from the NumClockEnables setter.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
            }
        }
        #endregion
    }
}
