/*
 * Shows the wallbox update screen, binds it to the injected view model, and stops the back button
 * from leaving it.
 */
using prilalin.lorremex.Components;
using prilalin.lorremex.Converters;
using prilalin.lorremex.Localizations;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Page = Microsoft.Maui.Controls.Page;

namespace prilalin.lorremex.Features.Wallbox;

public partial class WallboxUpdatePage : BasePage
{
    public WallboxUpdatePage(WallboxUpdatePageViewModel vm)
    {
        BindingContext = vm;
        InitializeComponent();
    }

    /// <summary>
    /// Returning true marks the back press as handled, so the page is never popped this way.
    /// </summary>
    protected override bool OnBackButtonPressed() => true;
}
