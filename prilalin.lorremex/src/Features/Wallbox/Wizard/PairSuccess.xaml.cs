/*
 * Shows the pairing success page bound to its view model, with back navigation disabled.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Wallbox.Wizard;

public partial class PairSuccess : BasePage
{
    public PairSuccess(PairSuccessViewModel vm)
    {
        BindingContext = vm;

        InitializeComponent();
    }

    /// <summary>
    /// Returning true marks the back press as handled, so the page is not popped.
    /// </summary>
    protected override bool OnBackButtonPressed()
        => true; // disable back on this view.
}
