/*
 * Code-behind for a content view whose layout comes entirely from XAML.
 */
namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews.DashboardInnerContentViews;

public partial class ChargingButtons : ContentView
{
	public ChargingButtons()
	{
		// Loads the paired XAML markup; without it the view shows nothing.
		InitializeComponent();
	}
}
