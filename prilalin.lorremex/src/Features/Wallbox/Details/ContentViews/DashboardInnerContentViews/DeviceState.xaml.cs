/*
 * A content view whose layout is defined entirely in XAML.
 */
namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews.DashboardInnerContentViews;

public partial class DeviceState : ContentView
{
  public DeviceState()
  {
    this.InitializeComponent();
  }
}
