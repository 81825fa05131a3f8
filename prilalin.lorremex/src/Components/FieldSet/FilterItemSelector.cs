/*
 * Builds a selectable list row in code from bindable properties. Each property is bound to a child
 * view, with the row itself as the binding source. An empty IconSrc or SecondaryText hides its
 * view through IsNotNullOrEmptyConverter. IsNextTextVisible, not the presence of text, decides
 * whether the note shows. The tap is handled on the whole grid, and its command and parameter are
 * read through bindings, so values set after construction still apply.
 */
using System.Windows.Input;
using prilalin.lorremex.Resources.Styles;

namespace prilalin.lorremex.Components.FieldSet;

/// <summary>
/// One selectable row of a filter or selection list: an optional icon, the text with an optional
/// second line, an optional note on the right (NextText, e.g. "Me") and a check box that shows
/// IsSelected. A tap on the row runs TapCommand with TapCommandParameter; the row's owner changes
/// IsSelected.
/// </summary>
public class FilterItemSelector : ContentView
{
	public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(FilterItemSelector));
	public static readonly BindableProperty SecondaryTextProperty = BindableProperty.Create(nameof(SecondaryText), typeof(string), typeof(FilterItemSelector));
	public static readonly BindableProperty IconSrcProperty = BindableProperty.Create(nameof(IconSrc), typeof(string), typeof(FilterItemSelector));
	/// <summary>
	/// Defaults to false, so a row starts unchecked until its owner binds or sets it.
	/// </summary>
	public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(FilterItemSelector), false);
	public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(FilterItemSelector));
	public static readonly BindableProperty TapCommandParameterProperty = BindableProperty.Create(nameof(TapCommandParameter), typeof(object), typeof(FilterItemSelector));
	public static readonly BindableProperty NextTextProperty = BindableProperty.Create(nameof(NextText), typeof(string), typeof(FilterItemSelector));
	/// <summary>
	/// Defaults to false, so setting NextText alone shows nothing until this is true.
	/// </summary>
	public static readonly BindableProperty IsNextTextVisibleProperty = BindableProperty.Create(nameof(IsNextTextVisible), typeof(bool), typeof(FilterItemSelector), false);

	public string Text
	{
		get => (string)GetValue(TextProperty);
		set => SetValue(TextProperty, value);
	}

	public string SecondaryText
	{
		get => (string)GetValue(SecondaryTextProperty);
		set => SetValue(SecondaryTextProperty, value);
	}

	public string IconSrc
	{
		get => (string)GetValue(IconSrcProperty);
		set => SetValue(IconSrcProperty, value);
	}

	public bool IsSelected
	{
		get => (bool)GetValue(IsSelectedProperty);
		set => SetValue(IsSelectedProperty, value);
	}

	public ICommand TapCommand
	{
		get => (ICommand)GetValue(TapCommandProperty);
		set => SetValue(TapCommandProperty, value);
	}

	public object TapCommandParameter
	{
		get => GetValue(TapCommandParameterProperty);
		set => SetValue(TapCommandParameterProperty, value);
	}

	public string NextText
	{
		get => (string)GetValue(NextTextProperty);
		set => SetValue(NextTextProperty, value);
	}

	public bool IsNextTextVisible
	{
		get => (bool)GetValue(IsNextTextVisibleProperty);
		set => SetValue(IsNextTextVisibleProperty, value);
	}

	public FilterItemSelector()
	{
		// One converter instance turns both IconSrc and SecondaryText into the visibility of their
		// views.
		var isNotEmpty = new Converters.IsNotNullOrEmptyConverter();

		// Centered vertically, so the icon stays in the middle of the row whether the text takes
		// one line or two.
		var icon = new Image { HeightRequest = 24, WidthRequest = 24, VerticalOptions = LayoutOptions.Center };
		icon.SetBinding(Image.SourceProperty, new Binding(nameof(IconSrc), source: this));
		icon.SetBinding(IsVisibleProperty, new Binding(nameof(IconSrc), source: this, converter: isNotEmpty));

		// Tail truncation keeps the text to one line, so long text is cut off instead of wrapping
		// under the note and the check box.
		var text = new Label { FontSize = 16, TextColor = Palette.PrilalinBlack, LineBreakMode = LineBreakMode.TailTruncation };
		text.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));

		var secondaryText = new Label { FontSize = 14, TextColor = Palette.PrilalinGray, LineBreakMode = LineBreakMode.TailTruncation };
		secondaryText.SetBinding(Label.TextProperty, new Binding(nameof(SecondaryText), source: this));
		secondaryText.SetBinding(IsVisibleProperty, new Binding(nameof(SecondaryText), source: this, converter: isNotEmpty));

		var nextText = new Label { FontSize = 14, FontAttributes = FontAttributes.Bold, TextColor = Palette.PrilalinBlue, VerticalOptions = LayoutOptions.Center };
		nextText.SetBinding(Label.TextProperty, new Binding(nameof(NextText), source: this));
		nextText.SetBinding(IsVisibleProperty, new Binding(nameof(IsNextTextVisible), source: this));

		// The row owns the tap, so the check box only shows the state.
		var check = new CheckBox { InputTransparent = true, Color = Palette.PrilalinBlue, VerticalOptions = LayoutOptions.Center };
		// One-way, so the check box only reflects IsSelected; because it is also
		// input-transparent, it never produces a change of its own that could be written back.
		check.SetBinding(CheckBox.IsCheckedProperty, new Binding(nameof(IsSelected), BindingMode.OneWay, source: this));

		// The columns hold the icon, the texts, the note and the check box; only the texts' star
		// column stretches, so the note and check box stay at the right edge.
		var grid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection(
				new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Auto)),
			ColumnSpacing = 10,
			Padding = new Thickness(0, 4),
		};
		grid.Add(icon, 0);
		grid.Add(new VerticalStackLayout { VerticalOptions = LayoutOptions.Center, Children = { text, secondaryText } }, 1);
		grid.Add(nextText, 2);
		grid.Add(check, 3);

		// Attached to the grid, not to a child, so a tap on any part of the row, the
		// input-transparent check box included, runs TapCommand with the current
		// TapCommandParameter.
		var tap = new TapGestureRecognizer();
		tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(TapCommand), source: this));
		tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(nameof(TapCommandParameter), source: this));
		grid.GestureRecognizers.Add(tap);

		Content = grid;
	}
}
