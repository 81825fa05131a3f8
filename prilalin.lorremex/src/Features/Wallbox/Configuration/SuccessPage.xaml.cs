/*
 * Displays a success page bound to the view model and ignores the hardware back button.
 */
using prilalin.lorremex.Components;
using Microsoft.Maui.Controls;

namespace prilalin.lorremex.Features.Wallbox.Configuration;

public partial class SuccessPage : BasePage
{
    public SuccessPage(SuccessPageViewModel vm)
    {
        this.BindingContext = vm;
        InitializeComponent();
    }

    /// <summary>
    /// Returning true marks the back press as handled, so the page cannot be popped that way.
    /// </summary>
    protected override bool OnBackButtonPressed() => true;
}
