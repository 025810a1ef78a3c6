/*
 * Code-behind for a WPF control. BindToModel sets a DataTrigModelBase as its DataContext, so the
 * XAML bindings read and edit that model.
 */
#region Using
using System.Windows.Controls;
#endregion

namespace MELROLOREyescanInterface
{
	/// <summary>
	/// Interaction logic for ReadDataBusTrigGUI.xaml
	/// </summary>
	public partial class DataReadTrigGUI : UserControl
    {
		public DataReadTrigGUI()
		{
			InitializeComponent();
		}

		public void BindToModel(DataTrigModelBase model)
		{
			this.DataContext = model;
		}
	}
}
