/*
 * Holds a WPF control that binds to a DataTrigModelBase, and a burst-length model. Each of the
 * model's enum choices carries a description and an occurrence count through attributes.
 * BurstLengthOccurrenceCount finds the count by reflection on the current choice. Write and Read
 * persist the choice as a BurstLength element containing the enum member name.
 */
#region Using
using System;
using System.Xml;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Reflection;
#endregion

namespace MELROLOREyescanInterface
{
	/// <summary>
	/// Interaction logic for WriteDataBusTrigGUI.xaml
	/// </summary>
	public partial class DataWriteTrigGUI : UserControl
	{
		public DataWriteTrigGUI()
		{
			InitializeComponent();
		}

		public void BindToModel(DataTrigModelBase model)
		{
			this.DataContext = model;
		}
	}


    #region Burstlength
    public class BurstLengthModel : INotifyPropertyChanged
    {
        public enum EBurstLengthChoices
        {
            /// <summary>
            /// On The Fly and 4 both map to an occurrence count of 4.
            /// </summary>
            [BurstLengthOccCount(4), Description("On The Fly")] OnTheFly,
            [BurstLengthOccCount(4), Description("4")] Four,
            [BurstLengthOccCount(8), Description("8")] Eight,
            [BurstLengthOccCount(10), Description("10")] Ten,
            [BurstLengthOccCount(16), Description("16")] Sixteen,
        }
        private EBurstLengthChoices _burstLength;

        [AttributeUsage(AttributeTargets.All)]
        public class BurstLengthOccCount : Attribute
        {
            public int OccCountValue;


            public BurstLengthOccCount(int occCountValue)
            {
                this.OccCountValue = occCountValue;
            }
        }

        public BurstLengthModel()
        {
            // The default is Eight, giving an occurrence count of 8.
            this.BurstLength = EBurstLengthChoices.Eight;
        }

        public EBurstLengthChoices BurstLength
        {
            get
            {
                return _burstLength;
            }

            set
            {
                _burstLength = value;
                // Raised on every assignment, even when the value is unchanged.
                OnPropertyChanged("BurstLength");

            }
        }

        public int BurstLengthOccurrenceCount
        {
            get
            {

                // Looks up the enum field named by the current value and reads its
                // BurstLengthOccCount; for example, Ten yields 10.
                Type type = BurstLength.GetType();
                FieldInfo info = type.GetField(BurstLength.ToString());
                BurstLengthOccCount attr = (BurstLengthOccCount)Attribute.GetCustomAttribute(info, typeof(BurstLengthOccCount));
                return (attr.OccCountValue);

            }
        }

        public void Write(XmlWriter xmlWriter)
        {
            // Stores the member name, for example <BurstLength>Sixteen</BurstLength>, which Read
            // parses back.
            xmlWriter.WriteElementString("BurstLength", this.BurstLength.ToString());
        }

        public void Read(XmlNode rootNode)
        {
            XmlNode burstLengthNode = rootNode.SelectSingleNode("BurstLength");
            if (burstLengthNode != null)
            {
                // Enum.Parse needs a matching member name and throws otherwise. A missing
                // BurstLength element leaves the current choice in place.
                this.BurstLength = (EBurstLengthChoices)Enum.Parse(typeof(EBurstLengthChoices), burstLengthNode.LastChild.InnerText);

            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string strPropertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
            }
        }
        #endregion
    }

    #endregion
}
