/*
 * Page whose XAML bindings read from the view model passed to its constructor.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Wallbox.Wizard;

public partial class AutoUpdateConfigurationPage : BasePage
{
    public AutoUpdateConfigurationPage(AutoUpdateConfigurationPageViewModel vm)
    {
        // Set before InitializeComponent, so bindings find the view model as elements are created.
        BindingContext = vm;
        InitializeComponent();
    }
}
