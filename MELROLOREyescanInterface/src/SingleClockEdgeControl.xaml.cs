/*
 * Code-behind for a WPF control. BindToModel makes a SingleClockEdgeModel its DataContext, so the
 * XAML bindings resolve against that model.
 */
#region Using
using System.Windows.Controls;
#endregion

namespace MELROLOREyescanInterface
{
	/// <summary>
	/// Interaction logic for SingleClockEdgeControl.xaml
	/// </summary>
	public partial class SingleClockEdgeControl : UserControl
    {
        #region Constructor(s)
		public SingleClockEdgeControl()
		{
			InitializeComponent();
		}
        #endregion

		public void BindToModel(SingleClockEdgeModel model)
		{
			this.DataContext = model;
		}
	}
}
