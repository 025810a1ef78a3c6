using System.Windows.Controls;

namespace MELROLOREyescanInterface
{
    public partial class ChipSelectTrigGUI : UserControl
    {
        public ChipSelectTrigGUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The XAML bindings resolve against the model set here as DataContext.
        /// </summary>
        public void BindToModel(ChipSelectTrigModel model)
        {
            this.DataContext = model;
        }
    }
}
