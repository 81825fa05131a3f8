/*
 * Wizard page whose XAML-defined controls bind to the injected internet-connection view model.
 */
using prilalin.lorremex.Components;
using prilalin.lorremex.Localizations;

namespace prilalin.lorremex.Features.Wallbox.Wizard;

public partial class ChooseInternetConnectionPage : BasePage
{
    public ChooseInternetConnectionPage(ChooseInternetConnectionViewModel vm)
    {
        // The view model is assigned before InitializeComponent, so XAML bindings resolve against
        // it as controls are built.
        BindingContext = vm;
        InitializeComponent();
    }
}
