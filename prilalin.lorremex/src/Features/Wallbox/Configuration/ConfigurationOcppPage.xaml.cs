/*
 * A MAUI page that takes its view model through the constructor and uses it as the binding source
 * for its XAML-defined controls.
 */
using CommunityToolkit.Maui.Converters;
using prilalin.lorremex.Components;
using prilalin.lorremex.Components.FieldSet;
using prilalin.lorremex.Components.Toggle;
using prilalin.lorremex.Localizations;

namespace prilalin.lorremex.Features.Wallbox.Configuration;

public partial class ConfigurationOcppPage : BasePage
{
    public ConfigurationOcppPage(ConfigurationOcppPageViewModel vm)
    {
        // Set before InitializeComponent, so the page's XAML bindings already have this view model
        // as their source when they are created.
        BindingContext = vm;
        
        InitializeComponent();
    }
}
