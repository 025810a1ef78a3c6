/*
 * Holds the scan-mode choice between an overlay scan and a signal-trace scan, together with the
 * position within the burst used for signal tracing. Both values have defaults set in the
 * constructor and raise PropertyChanged on every assignment. They are written to XML as enum
 * member names and parsed back from those names, and each value is read independently when its
 * element is present.
 */
namespace MELROLOREyescanInterface
{
    using System;
    using System.ComponentModel;
    using System.Xml;

    //***************************************************************
    public class OverlayOrBurstScanModel : INotifyPropertyChanged
    {
        public enum EScanMode { OverlayScan, SignalTraceScan };
        /// <summary>
        /// The Description attributes attach short labels; serialization below writes the member
        /// names, such as "MiddleOfBurst", not these labels.
        /// </summary>
        public enum ESignalTraceScanPosition { [Description("Beginning")] BeginningOfBurst, [Description("Middle")] MiddleOfBurst, [Description("End")] EndOfBurst };

        private EScanMode _scanMode;
        private ESignalTraceScanPosition _signalTraceScanPosition;

        //===========================================================
        public OverlayOrBurstScanModel()
        {
            // These assignments fire PropertyChanged while no handler can be attached yet.
            ScanMode = OverlayOrBurstScanModel.EScanMode.OverlayScan;
            SignalTraceScanPosition = OverlayOrBurstScanModel.ESignalTraceScanPosition.BeginningOfBurst;
        }

        //===========================================================
        public EScanMode ScanMode
        {
            get
            {
                return _scanMode;
            }
            set
            {
                // There is no equality check here, so assigning the current value still notifies
                // listeners.
                _scanMode = value;
                OnPropertyChanged("ScanMode");
            }
        }

        //===========================================================
        public ESignalTraceScanPosition SignalTraceScanPosition
        {
            get
            {
                return _signalTraceScanPosition;
            }
            set
            {
                // The position is stored independently of ScanMode and is kept even while the mode
                // is OverlayScan.
                _signalTraceScanPosition = value;
                OnPropertyChanged("SignalTraceScanPosition");
            }
        }

        #region Serialization
        //===========================================================
        public void Write(XmlWriter xmlWriter)
        {
            xmlWriter.WriteElementString("ScanMode", ScanMode.ToString());
            xmlWriter.WriteElementString("SignalTraceScanPosition", SignalTraceScanPosition.ToString());
        }

        //===========================================================
        public void Read(XmlNode rootNode)
        {
            XmlNode scanModeNode = rootNode.SelectSingleNode("ScanMode");
            if (scanModeNode != null)
            {
                // Enum.Parse is case-sensitive here and throws an ArgumentException for an unknown
                // name; a missing element keeps the current mode. Numeric text such as "1" also
                // parses, giving the member with that value.
                ScanMode = (OverlayOrBurstScanModel.EScanMode)Enum.Parse(typeof(OverlayOrBurstScanModel.EScanMode), scanModeNode.LastChild.InnerText);
            }
            XmlNode signalTraceScanPosnNode = rootNode.SelectSingleNode("SignalTraceScanPosition");
            if (signalTraceScanPosnNode != null)
            {
                // This follows the same parsing rules as ScanMode, so "EndOfBurst" parses but
                // "end" throws.
                SignalTraceScanPosition = (OverlayOrBurstScanModel.ESignalTraceScanPosition)Enum.Parse(typeof(OverlayOrBurstScanModel.ESignalTraceScanPosition), signalTraceScanPosnNode.LastChild.InnerText);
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
