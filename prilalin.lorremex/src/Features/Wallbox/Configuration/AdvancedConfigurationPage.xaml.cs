/*
 * Shows a page whose XAML binds to the view model handed to its constructor.
 */
using prilalin.lorremex.Features.Wallbox.Configuration;
using prilalin.lorremex.Localizations;
namespace prilalin.lorremex.Features.Wallbox.Configuration;

public partial class AdvancedConfigurationPage : Components.BasePage
{
    public AdvancedConfigurationPage(AdvancedConfigurationPageViewModel vm)
    {
        // Assigned before InitializeComponent, so bindings see this view model as the XAML loads.
        BindingContext = vm;
        InitializeComponent();
    }
}
