/*
 * Options dialog whose module type choices come from Utils.EnumToList over EModuleType. The caller
 * passes an OptionsModel to BindToModel, which sets it as DataContext so the markup's bindings
 * edit it. OK ends the dialog with DialogResult true.
 */
using System.Windows;
using System.Windows.Controls;
using MELROLOREyescanInterface;

namespace VeldaTro
{
    /// <summary>
    /// Interaction logic for OptionsGUI.xaml
    /// </summary>
    public partial class OptionsGUI : Window
    {
        public OptionsGUI()
        {
            InitializeComponent();
            x_moduleType.ItemsSource = Utils.EnumToList(typeof(EModuleType));
        }

        public void BindToModel(OptionsModel model)
        {
            DataContext = model;
        }

        private void OKClicked(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
