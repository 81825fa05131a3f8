/*
 * Page that takes its view model through the constructor and uses it as the binding source.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Wallbox.Configuration.SuperAdmin;

public partial class SuperadminConfigurationPage : BasePage
{
    public SuperadminConfigurationPage(SuperadminConfigurationViewModel vm)
    {
        // The binding context is set before the XAML loads, so its bindings find the view model
        // straight away.
        BindingContext = vm;

        InitializeComponent();
    }
}
