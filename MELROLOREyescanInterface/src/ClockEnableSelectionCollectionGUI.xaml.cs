/*
 * Code-behind for a user control whose XAML bindings resolve against the
 * ClockEnableSelectionCollectionModel that BindToModel sets as DataContext; the control keeps no
 * state of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace MELROLOREyescanInterface
{
    /// <summary>
    /// Interaction logic for ClockEnableSelectionCollectionGUI.xaml
    /// </summary>
    public partial class ClockEnableSelectionCollectionGUI : UserControl
    {
        public ClockEnableSelectionCollectionGUI()
        {
            InitializeComponent();
        }

        public void BindToModel(ClockEnableSelectionCollectionModel model)
        {
            this.DataContext = model;
        }
    }
}
