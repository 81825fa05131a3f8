/*
 * Draws one title-bar status mark. The constructor binds a 20-unit icon to IconSrc and a gray
 * label to Text, in a horizontal stack. The label's visibility also follows Text, so a mark can
 * show the icon alone.
 */
using prilalin.lorremex.Resources.Styles;

namespace prilalin.lorremex.Components.Loader;

/// <summary>
/// A status mark of the title bar (offline, Bluetooth, sync, download): its icon and, when given,
/// a short text beside it.
/// </summary>
public class LoadingInfoTopbar : ContentView
{
	public static readonly BindableProperty IconSrcProperty = BindableProperty.Create(nameof(IconSrc), typeof(string), typeof(LoadingInfoTopbar));
	public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(LoadingInfoTopbar));

	public string IconSrc
	{
		get => (string)GetValue(IconSrcProperty);
		set => SetValue(IconSrcProperty, value);
	}

	public string Text
	{
		get => (string)GetValue(TextProperty);
		set => SetValue(TextProperty, value);
	}

	public LoadingInfoTopbar()
	{
		var icon = new Image { HeightRequest = 20, WidthRequest = 20, VerticalOptions = LayoutOptions.Center };
		icon.SetBinding(Image.SourceProperty, new Binding(nameof(IconSrc), source: this));

		var text = new Label { FontSize = 14, TextColor = Palette.PrilalinGray, VerticalOptions = LayoutOptions.Center };
		text.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
		// Text drives both the label's content and, through IsNotNullOrEmptyConverter, its
		// visibility. An icon-only mark leaves Text unset, so no empty label takes spacing beside
		// the icon.
		text.SetBinding(IsVisibleProperty, new Binding(nameof(Text), source: this, converter: new Converters.IsNotNullOrEmptyConverter()));

		Content = new HorizontalStackLayout { Spacing = 8, Children = { icon, text } };
	}
}
