/*
 * Page that binds its XAML to the view model passed into its constructor.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Network.Configurations;

public partial class NetworkDetailsPage : BasePage
{
    public NetworkDetailsPage(NetworkDetailsPageViewModel vm)
    {
        // Set first, so bindings already have this context when the XAML is created.
        BindingContext = vm;
        InitializeComponent();
    }
}
