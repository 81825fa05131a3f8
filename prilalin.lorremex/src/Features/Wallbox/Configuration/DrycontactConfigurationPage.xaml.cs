/*
 * Page that takes its view model from the constructor and binds it before loading the XAML.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Wallbox.Configuration;

public partial class DrycontactConfigurationPage : BasePage
{
    public DrycontactConfigurationPage(DrycontactConfigurationPageViewModel vm)
    {
        // Set before InitializeComponent, so bindings created by the XAML resolve against the view
        // model.
        BindingContext = vm;
        InitializeComponent();
    }
}
