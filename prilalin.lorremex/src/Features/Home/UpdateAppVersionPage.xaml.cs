/*
 * Page bound to its view model that the hardware back button cannot leave.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Home;

public partial class UpdateAppVersionPage : BasePage
{
    public UpdateAppVersionPage(UpdateAppVersionViewModel vm)
    {
        BindingContext = vm;

        InitializeComponent();
    }
    
    /// <summary>
    /// Returning true marks the press as handled, so MAUI skips its default pop.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // doing nothing and stay on this page
        return true;
    }
}
