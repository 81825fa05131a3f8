using CommunityToolkit.Maui.Views;
using prilalin.lorremex.Resources.Styles;

namespace prilalin.lorremex.Components.Loader;

/// <summary>
/// The app-wide busy popup: a running activity indicator that a tap outside cannot dismiss. The
/// view model that opened it closes it.
/// </summary>
public class LoadingView : Popup
{
	public LoadingView()
	{
		CanBeDismissedByTappingOutsideOfPopup = false;
		Color = Palette.PrilalinTransparent;
		Content = new ActivityIndicator
		{
			IsRunning = true,
			Color = Palette.PrilalinBlue,
			HeightRequest = 50,
			WidthRequest = 50,
		};
	}
}
