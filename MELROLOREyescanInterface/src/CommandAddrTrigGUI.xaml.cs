/*
 * Code-behind for two user controls that each display one model: BindToModel makes that model the
 * DataContext, so the XAML bindings read and edit it directly.
 */
using System.Windows;
using System.Windows.Controls;

namespace MELROLOREyescanInterface
{
  public partial class RegularOrNoBackToBackGUI : UserControl
  {
    public RegularOrNoBackToBackGUI()
    {
      InitializeComponent();
      // The variety choices come from ETriggerVariety once, at construction, independent of which
      // model is bound later.
      x_triggerVariety.ItemsSource = Utils.EnumToList(typeof(RegularOrNoBackToBackModel.ETriggerVariety));
    }

    public void BindToModel(RegularOrNoBackToBackModel model)
    {
      this.DataContext = model;
    }
  }

  public partial class CommandAddrTrigGUI : UserControl
  {
    public CommandAddrTrigGUI()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The XAML bindings resolve against the model set here as DataContext.
    /// </summary>
    public void BindToModel(CommandAddrTrigModel model)
    {
      this.DataContext = model;
    }
  }
}
