using System.Windows.Controls;

namespace MELROLOREyescanInterface
{
    public partial class ChipSelectSelectionCollectionGUI : UserControl
    {
        public ChipSelectSelectionCollectionGUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The XAML bindings resolve against the model set here as DataContext.
        /// </summary>
        public void BindToModel(ChipSelectSelectionCollectionModel model)
        {
            this.DataContext = model;
        }
    }
}
