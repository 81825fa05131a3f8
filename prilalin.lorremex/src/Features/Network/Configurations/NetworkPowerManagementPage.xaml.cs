/*
 * Builds the network power management page and binds it to its view model.
 */
#nullable disable
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Network.Configurations;

public partial class NetworkPowerManagementPage : BasePage
{
  public NetworkPowerManagementPage(NetworkPowerManagementViewModel vm)
  {
    // Set before InitializeComponent so markup bindings find the view model as it loads.
    BindingContext = vm;
    InitializeComponent();
  }
}
