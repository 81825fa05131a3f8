/*
 * Code-behind for a XAML content view whose constructor just loads its markup.
 */
using prilalin.lorremex.Components.FieldSet;
using prilalin.lorremex.Localizations;

namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews.DashboardInnerContentViews;

public partial class ChargingModeSegmentedControl : ContentView
{
    public ChargingModeSegmentedControl()
    {
        // Named child elements stay null until this generated call builds and assigns them.
        InitializeComponent();
    }
}
