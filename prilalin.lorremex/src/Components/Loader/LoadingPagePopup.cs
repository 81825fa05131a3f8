namespace prilalin.lorremex.Components.Loader;

/// <summary>
/// The body of a popup shown through the LoaderViewTemplate control template, which adds the back
/// arrow (when ShowBackButton is set), the offline/Bluetooth/sync bars and the busy indicator of
/// the popup's view model around the content.
/// </summary>
public class LoadingPagePopup : ContentView
{
	public static readonly BindableProperty ShowBackButtonProperty = BindableProperty.Create(nameof(ShowBackButton), typeof(bool), typeof(LoadingPagePopup), false);

	public bool ShowBackButton
	{
		get => (bool)GetValue(ShowBackButtonProperty);
		set => SetValue(ShowBackButtonProperty, value);
	}
}
