using System.Windows.Controls;

namespace MELROLOREyescanInterface
{
    public partial class OverlayOrBurstScanGUI : UserControl
    {
        public OverlayOrBurstScanGUI()
        {
            InitializeComponent();
            x_scanMode.ItemsSource = Utils.EnumToList(typeof(OverlayOrBurstScanModel.EScanMode));
            x_signalTraceScanPosition.ItemsSource = Utils.EnumToList(typeof(OverlayOrBurstScanModel.ESignalTraceScanPosition));
        }

        /// <summary>
        /// The XAML bindings resolve against the model set here as DataContext.
        /// </summary>
        public void BindToModel(OverlayOrBurstScanModel model)
        {
            this.DataContext = model;
        }
    }
}
