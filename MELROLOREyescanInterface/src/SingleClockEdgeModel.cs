/*
 * Stores a single flag that says whether single-edge clocking is used; it defaults to false and
 * notifies listeners only when the value actually changes. The flag round-trips through one
 * "SingleEdgeClocking" XML element written as "True" or "False".
 */
namespace MELROLOREyescanInterface
{
    using System;
    using System.ComponentModel;
    using System.Xml;

    //***************************************************************
    public class SingleClockEdgeModel : INotifyPropertyChanged
    {
        private bool _singleEdgeClocking;

        //===========================================================
        public SingleClockEdgeModel()
        {
            // The field is already false, so this assignment raises no notification.
            SingleEdgeClocking = false;
        }

        //===========================================================
        public bool SingleEdgeClocking
        {
            get
            {
                return _singleEdgeClocking;
            }
            set
            {
                // Assigning an equal value raises no PropertyChanged event.
                if (_singleEdgeClocking != value)
                {
                    _singleEdgeClocking = value;
                    OnPropertyChanged("SingleEdgeClocking");
                }
            }
        }

        #region Serialization
        //===========================================================
        public void Write(XmlWriter xmlWriter)
        {
            // Boolean.ToString writes "True" or "False", which Read parses back
            // case-insensitively.
            xmlWriter.WriteElementString("SingleEdgeClocking", SingleEdgeClocking.ToString());
        }

        //===========================================================
        public void Read(XmlNode rootNode)
        {
            XmlNode singleEdgeNode = rootNode.SelectSingleNode("SingleEdgeClocking");
            // Unlike the other models' Read methods, a missing element resets the flag to false
            // instead of keeping the current value, so reading a node without it clears an earlier
            // true.
            if (singleEdgeNode != null)
            {
                // Text other than a boolean makes Convert.ToBoolean throw a FormatException.
                SingleEdgeClocking = Convert.ToBoolean(singleEdgeNode.LastChild.InnerText);
            }
            else
                SingleEdgeClocking = false;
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
