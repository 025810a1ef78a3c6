/*
 * Holds one chip-select line of a scan: its fixed index, whether it takes part, and which clock
 * enable qualifies it. Each change raises PropertyChanged so bound controls follow. Write emits
 * the Active and ClockEnableSelection elements inside the element the caller opens, and Read
 * parses them back.
 */
namespace MELROLOREyescanInterface
{
    using System;
    using System.ComponentModel;
    using System.Xml;

    //***************************************************************
    public class ChipSelectSelectionModel : INotifyPropertyChanged
    {
        private int _chipSelectNum;
        private bool _chipSelectActive;
        private int _clockEnableSelection;

        //===========================================================
        public ChipSelectSelectionModel(int chipSelectNum)
        {
            // Both values equal the field defaults, so these two assignments raise no notice.
            ChipSelectActive = false;
            ClockEnableSelection = 0;
            ChipSelectNum = chipSelectNum;
        }

        //===========================================================
        public int ChipSelectNum
        {
            get
            {
                return _chipSelectNum;
            }
            // The index the collection gave this line, counting from 0.
            private set
            {
                // This setter has no equality check and is only called from the constructor.
                _chipSelectNum = value;
                OnPropertyChanged("ChipSelectNum");
            }
        }

        //===========================================================
        // True when this chip select takes part in the scan.
        public bool ChipSelectActive
        {
            get
            {
                return _chipSelectActive;
            }
            set
            {
                if (_chipSelectActive != value)
                {
                    _chipSelectActive = value;
                    OnPropertyChanged("ChipSelectActive");
                }
            }
        }

        //===========================================================
        // 0 means no clock enable; n qualifies the chip select with CKE bit n-1.
        public int ClockEnableSelection
        {
            get
            {
                return _clockEnableSelection;
            }
            set
            {
                if (_clockEnableSelection != value)
                {
                    _clockEnableSelection = value;
                    OnPropertyChanged("ClockEnableSelection");
                }
            }
        }

        //===========================================================
        public string Name
        {
            get
            {
                // For example, index 2 gives "Chip Select 2", counting from 0 like ChipSelectNum.
                return "Chip Select " + ChipSelectNum.ToString();
            }
        }

        #region Serialization
        //===========================================================
        public void Write(XmlWriter xmlWriter)
        {
            // Boolean ToString gives "True" or "False", which Convert.ToBoolean in Read accepts.
            xmlWriter.WriteElementString("Active", ChipSelectActive.ToString());
            xmlWriter.WriteElementString("ClockEnableSelection", ClockEnableSelection.ToString());
        }

        //===========================================================
        public void Read(XmlNode chipSelectNode)
        {
            // A missing element leaves its current value.
            XmlNode activeNode = chipSelectNode.SelectSingleNode("Active");
            if (activeNode != null)
            {
                // Convert.ToBoolean throws FormatException for text other than true or false,
                // compared without case.
                ChipSelectActive = Convert.ToBoolean(activeNode.LastChild.InnerText);
            }
            XmlNode clockEnableNode = chipSelectNode.SelectSingleNode("ClockEnableSelection");
            if (clockEnableNode != null)
            {
                // Convert.ToInt32 throws for text that is not an integer. The value is kept as
                // stored, with no comparison against the collection's NumClockEnables.
                ClockEnableSelection = Convert.ToInt32(clockEnableNode.LastChild.InnerText);
            }
        }
        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        //===========================================================
        private void OnPropertyChanged(string strPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
            }
        }
        #endregion
    }
}
