/*
 * Code-behind for a XAML content view whose constructor only loads its markup-defined layout.
 */
using prilalin.lorremex.Components.FieldSet;

namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews.DashboardInnerContentViews;

public partial class MaxRechargePowerButton : ContentView
{
    public MaxRechargePowerButton()
    {
        InitializeComponent();
    }
}
