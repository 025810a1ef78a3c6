using System.Windows;
using System.Windows.Controls;

namespace MELROLOREyescanInterface
{
  public partial class RegularOrNoBackToBackGUI : UserControl
  {
    public RegularOrNoBackToBackGUI()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Binds the XAML to this model through DataContext, replacing any earlier model.
    /// </summary>
    public void BindToModel(RegularOrNoBackToBackModel model)
    {
      this.DataContext = model;
    }
  }
}
