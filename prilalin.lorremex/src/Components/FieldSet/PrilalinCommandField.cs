/*
 * Draws a tappable selection field. The constructor binds two labels and an image to Title, Value
 * and IconSrc, places them in a two-column grid inside a rounded border, and binds a tap
 * recognizer on that border to OpenCommand. The field never sets Value itself; it only shows what
 * is bound to it. What a tap opens and how the chosen value comes back are left to the bound
 * command.
 */
using System.Windows.Input;
using prilalin.lorremex.Resources.Styles;

namespace prilalin.lorremex.Components.FieldSet;

/// <summary>
/// A field that opens a picker instead of taking typed text: its title, the current value and an
/// arrow icon in a bordered box. A tap runs OpenCommand.
/// </summary>
public class PrilalinCommandField : ContentView
{
	public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(PrilalinCommandField));
	public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(string), typeof(PrilalinCommandField));
	public static readonly BindableProperty OpenCommandProperty = BindableProperty.Create(nameof(OpenCommand), typeof(ICommand), typeof(PrilalinCommandField));
	/// <summary>
	/// The arrow icon is the default, so only a field that needs another icon sets IconSrc.
	/// </summary>
	public static readonly BindableProperty IconSrcProperty = BindableProperty.Create(nameof(IconSrc), typeof(string), typeof(PrilalinCommandField), "ico_next.png");

	public string Title
	{
		get => (string)GetValue(TitleProperty);
		set => SetValue(TitleProperty, value);
	}

	public string Value
	{
		get => (string)GetValue(ValueProperty);
		set => SetValue(ValueProperty, value);
	}

	public ICommand OpenCommand
	{
		get => (ICommand)GetValue(OpenCommandProperty);
		set => SetValue(OpenCommandProperty, value);
	}

	public string IconSrc
	{
		get => (string)GetValue(IconSrcProperty);
		set => SetValue(IconSrcProperty, value);
	}

	public PrilalinCommandField()
	{
		var title = new Label { FontSize = 14, TextColor = Palette.PrilalinGray };
		title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));

		// The value is bold and cut off with an ellipsis, so a long value stays on one line and
		// never pushes the icon out.
		var value = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold, TextColor = Palette.PrilalinBlack, LineBreakMode = LineBreakMode.TailTruncation };
		value.SetBinding(Label.TextProperty, new Binding(nameof(Value), source: this));

		var icon = new Image { HeightRequest = 18, WidthRequest = 18, VerticalOptions = LayoutOptions.Center };
		icon.SetBinding(Image.SourceProperty, new Binding(nameof(IconSrc), source: this));

		// The star column takes all the width the Auto icon column leaves. The text shrinks, and
		// the 18-unit icon keeps its place at the right edge.
		var grid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto)),
			ColumnSpacing = 10,
		};
		grid.Add(new VerticalStackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center, Children = { title, value } }, 0);
		grid.Add(icon, 1);

		var tap = new TapGestureRecognizer();
		// The tap binds to OpenCommand instead of reading it once, so a command set after
		// construction is still the one that runs.
		tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(OpenCommand), source: this));

		var border = new Border
		{
			Stroke = Palette.PrilalinLightGray,
			StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 8 },
			Padding = new Thickness(10, 5),
			Content = grid,
		};
		// The recognizer sits on the border, not on a label, so a tap anywhere in the box opens
		// the picker.
		border.GestureRecognizers.Add(tap);
		Content = border;
	}
}
