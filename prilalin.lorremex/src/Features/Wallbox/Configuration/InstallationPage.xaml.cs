/*
 * Wizard page that takes its view model as a constructor argument and makes it the binding context
 * for the page's XAML markup.
 */
using prilalin.lorremex.Components.FieldSet;
using prilalin.lorremex.Converters;
using prilalin.lorremex.Localizations;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using WizardPage = prilalin.lorremex.Components.BasePage;

namespace prilalin.lorremex.Features.Wallbox.Configuration;

public partial class InstallationPage : WizardPage
{
#pragma warning disable CS8892
    public InstallationPage(InstallationPageViewModel vm)
#pragma warning restore CS8892
    {
        // Set before InitializeComponent so the bindings the markup creates resolve against vm
        // from the start.
        BindingContext = vm;

        InitializeComponent();
    }
}
