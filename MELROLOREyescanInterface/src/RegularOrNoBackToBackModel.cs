/*
 * Holds the trigger variety chosen for a scan and raises PropertyChanged whenever it is set. It
 * saves and restores that choice as one XML element holding the enum member's name.
 */
namespace MELROLOREyescanInterface
{
    using System;
    using System.ComponentModel;
    using System.Xml;

    //***************************************************************
    public class RegularOrNoBackToBackModel : INotifyPropertyChanged
    {
        /// <summary>
        /// StandardRegular scans every burst; NoBackToBack skips bursts that follow another read
        /// or write too closely. The XML stores the member names.
        /// </summary>
        public enum ETriggerVariety { [Description("Standard")] StandardRegular, [Description("No Back-to-Back")] NoBackToBack };

        private ETriggerVariety _triggerVariety;

        //===========================================================
        public RegularOrNoBackToBackModel()
        {
            // Goes through the property, so a notice is raised, though nothing can have subscribed
            // yet.
            TriggerVariety = ETriggerVariety.StandardRegular;
        }

        //===========================================================
        public ETriggerVariety TriggerVariety
        {
            get
            {
                return _triggerVariety;
            }
            set
            {
                // There is no equality check, so setting the same value again still raises a
                // notice.
                _triggerVariety = value;
                OnPropertyChanged("TriggerVariety");
            }
        }

        #region Serialization
        //===========================================================
        public void Write(XmlWriter xmlWriter)
        {
            // Writes the member name, such as "NoBackToBack", not its Description text.
            xmlWriter.WriteElementString("TriggerVariety", TriggerVariety.ToString());
        }

        //===========================================================
        public void Read(XmlNode rootNode)
        {
            // A missing element keeps the current value.
            XmlNode triggerVarietyNode = rootNode.SelectSingleNode("TriggerVariety");
            if (triggerVarietyNode != null)
            {
                // Enum.Parse here is case-sensitive and throws ArgumentException for an unknown
                // name. For example, the description text "No Back-to-Back" would fail to parse.
                TriggerVariety = (ETriggerVariety)Enum.Parse(typeof(ETriggerVariety), triggerVarietyNode.LastChild.InnerText);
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
