/*
 * Page for the wallbox configuration details, bound to the view model passed to its constructor.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Wallbox.Configuration;

public partial class WallboxConfigurationDetailsPage : BasePage
{
    public WallboxConfigurationDetailsPage(WallboxConfigurationDetailsPageViewModel vm)
    {
        // The binding context is set before the XAML is loaded, so its bindings start with this
        // view model.
        BindingContext = vm;
        InitializeComponent();
    }
}
