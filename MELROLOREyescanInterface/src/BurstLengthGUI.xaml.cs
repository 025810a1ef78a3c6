using System.Windows.Controls;

namespace MELROLOREyescanInterface
{
    public partial class BurstLengthGUI : UserControl
    {
        public BurstLengthGUI()
        {
            InitializeComponent();
            x_burstLength.ItemsSource = Utils.EnumToList(typeof(BurstLengthModel.EBurstLengthChoices));
        }

        /// <summary>
        /// The XAML bindings resolve against the model set here as DataContext.
        /// </summary>
        public void BindToModel(BurstLengthModel model)
        {
            this.DataContext = model;
        }
    }
}
