/*
 * Code-behind for a diagnostic wizard page that takes its view model in the constructor and binds
 * its XAML to it.
 */
using CommunityToolkit.Maui.Converters;
using prilalin.lorremex.Components;
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Features.Wallbox.Wizard.Diagnostic;

public partial class UrbanDiagnosticPage : BasePage
{
    public UrbanDiagnosticPage(UrbanDiagnosticPageViewModel vm)
    {
        // Set before InitializeComponent so the bindings the XAML creates already resolve against
        // the view model.
        BindingContext = vm;
        InitializeComponent();
    }
}
