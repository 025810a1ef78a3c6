/*
 * Represents a single clock-enable entry: a fixed index given at construction, a display name
 * built from that index, and an active flag. The active flag raises change notifications and is
 * the only value written to or read from XML.
 */
namespace MELROLOREyescanInterface
{
    using System;
    using System.ComponentModel;
    using System.Xml;

    //***************************************************************
    public class ClockEnableSelectionModel : INotifyPropertyChanged
    {
        private int _clockEnableNum;
        private bool _clockEnableActive;

        //===========================================================
        public ClockEnableSelectionModel(int clockEnableNum)
        {
            // The field already defaults to false, so this assignment raises no notification.
            ClockEnableActive = false;
            ClockEnableNum = clockEnableNum;
        }

        //===========================================================
        public int ClockEnableNum
        {
            get
            {
                return _clockEnableNum;
            }
            // The index can only be set from the constructor, and each set raises a notification
            // regardless of the value.
            private set
            {
                _clockEnableNum = value;
                OnPropertyChanged("ClockEnableNum");
            }
        }

        //===========================================================
        public bool ClockEnableActive
        {
            get
            {
                return _clockEnableActive;
            }
            set
            {
                if (_clockEnableActive != value)
                {
                    _clockEnableActive = value;
                    OnPropertyChanged("ClockEnableActive");
                }
            }
        }

        //===========================================================
        public string Name
        {
            get
            {
                // For example, index 2 gives "Clock Enable 2".
                return "Clock Enable " + ClockEnableNum.ToString();
            }
        }

        #region Serialization
        //===========================================================
        public void Write(XmlWriter xmlWriter)
        {
            // Boolean.ToString writes "True" or "False", which Convert.ToBoolean in Read parses
            // without regard to case.
            xmlWriter.WriteElementString("Active", ClockEnableActive.ToString());
        }

        //===========================================================
        public void Read(XmlNode clockEnableNode)
        {
            XmlNode activeNode = clockEnableNode.SelectSingleNode("Active");
            // A missing Active element leaves the flag as it is. Text that is not a boolean makes
            // Convert.ToBoolean throw a FormatException.
            if (activeNode != null)
            {
                ClockEnableActive = Convert.ToBoolean(activeNode.LastChild.InnerText);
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
