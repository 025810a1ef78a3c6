/*
 * Keeps one selectable line per chip select found in a labels XML, plus the count of clock enables
 * those lines can choose from. Initialize reads the counts. Setting NumChipSelects rebuilds the
 * collection, and each line is numbered by its index. Write and Read then save and restore each
 * line's settings by position, so Read must come after the counts are set. GetChipSelectsInScan
 * and NumChipSelectsInScan filter the lines down to the active ones. Changes to the counts and to
 * the collection raise PropertyChanged for bound views.
 */
namespace MELROLOREyescanInterface
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Xml;

    //***************************************************************
    public class ChipSelectSelectionCollectionModel : INotifyPropertyChanged
    {
        private int _numChipSelects;
        private int _numClockEnables;

        //===========================================================
        public ChipSelectSelectionCollectionModel()
        {
            // This line is needed because the next line sets NumChipSelects to 0, which equals the
            // field's default. The setter then changes nothing and builds no collection, so
            // without this the collection would be null.
            ChipSelectCollection = new ObservableCollection<ChipSelectSelectionModel>();
            NumChipSelects = 0;
            NumClockEnables = 0;
        }

        //===========================================================
        public ObservableCollection<ChipSelectSelectionModel> ChipSelectCollection { get; set; }

        //===========================================================
        public int NumChipSelects
        {
            get
            {
                return _numChipSelects;
            }
            set
            {
                // A change of count discards every line, so saved settings are read after it.
                if (_numChipSelects != value)
                {
                    _numChipSelects = value;
                    ChipSelectCollection = new ObservableCollection<ChipSelectSelectionModel>();
                    for (int i = 0; i < _numChipSelects; i++)
                    {
                        ChipSelectCollection.Add(new ChipSelectSelectionModel(i));
                    }
                    OnPropertyChanged("NumChipSelects");
                    OnPropertyChanged("ChipSelectCollection");
                }
            }
        }

        //===========================================================
        // The number of CKE bits a chip select can be qualified with.
        public int NumClockEnables
        {
            get
            {
                return _numClockEnables;
            }
            set
            {
                if (_numClockEnables != value)
                {
                    _numClockEnables = value;
                    OnPropertyChanged("NumClockEnables");
                }
            }
        }

        //===========================================================
        public int NumChipSelectsInScan
        {
            get
            {
                return GetChipSelectsInScan().Count;
            }
        }

        //===========================================================
        // Parses the labels XML: the CS# label's bits give the chip selects and the CKE label's
        // bits the clock enables; a missing label leaves its count unchanged.
        //===========================================================
        public void Initialize(string labelXML)
        {
            StringReader xmlStringReader = new StringReader(labelXML);
            XmlDocument xmlDoc = new XmlDocument();
            // Malformed XML makes Load throw before any count is changed.
            xmlDoc.Load(xmlStringReader);
            // The root element must be named Labels.
            XmlNode labelsNode = xmlDoc.SelectSingleNode("Labels");
            XmlNodeList labelNodeList = labelsNode.SelectNodes("Label");
            for (int labelIndex = 0; labelIndex < labelNodeList.Count; labelIndex++)
            {
                XmlNode labelNode = labelNodeList.Item(labelIndex);
                XmlNode labelNameNode = labelNode.SelectSingleNode("LabelName");
                // The label name is the text of the LabelName element's last child node.
                string labelName = labelNameNode.LastChild.InnerText;

                if (labelName == "CS#")
                {
                    NumChipSelects = labelNode.SelectNodes("Bit").Count;
                }
                else if (labelName == "CKE")
                {
                    NumClockEnables = labelNode.SelectNodes("Bit").Count;
                }
            }
            xmlStringReader.Close();
        }

        //===========================================================
        public List<ChipSelectSelectionModel> GetChipSelectsInScan()
        {
            // A new list in collection order, holding the same line objects, so changes made
            // through it reach the collection.
            List<ChipSelectSelectionModel> list = new List<ChipSelectSelectionModel>();
            foreach (ChipSelectSelectionModel chipSelect in ChipSelectCollection)
            {
                if (chipSelect.ChipSelectActive)
                {
                    list.Add(chipSelect);
                }
            }
            return list;
        }

        #region Serialization
        //===========================================================
        public void Write(XmlWriter xmlWriter)
        {
            // One ChipSelect element per line, in index order, because Read matches them by
            // position.
            foreach (ChipSelectSelectionModel chipSelect in ChipSelectCollection)
            {
                xmlWriter.WriteStartElement("ChipSelect");
                chipSelect.Write(xmlWriter);
                xmlWriter.WriteEndElement();
            }
        }

        //===========================================================
        public void Read(XmlNode rootNode)
        {
            XmlNodeList chipSelectNodeList = rootNode.SelectNodes("ChipSelect");

            // Only the shorter of the lines and the saved elements is applied.
            int reduceSize = Math.Min(ChipSelectCollection.Count, chipSelectNodeList.Count);
            for (int i = 0; i < reduceSize; i++)
            {
                ChipSelectCollection[i].Read(chipSelectNodeList[i]);
            }
        }
        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        //===========================================================
        private void OnPropertyChanged(string strPropertyName)
        {
            // The notice is raised only when something has subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
            }
        }
        #endregion
    }
}
