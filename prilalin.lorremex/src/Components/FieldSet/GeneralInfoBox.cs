/*
 * Builds an information row in code from bindable properties bound to an icon, two labels and an
 * update button. Every binding uses the box itself as its source, so changes on the box reach the
 * children. Colors, font attributes and line breaking of the labels can be restyled for each use;
 * the defaults are a gray plain title and black bold wrapped data. The update button is hidden
 * unless CanUpdate is true, and its icon defaults to an edit image.
 */
using System.Windows.Input;
using prilalin.lorremex.Resources.Styles;

namespace prilalin.lorremex.Components.FieldSet;

/// <summary>
/// One row of information: an optional icon, a small title above the value, and, when CanUpdate is
/// set, an update icon that runs UpdateCommand. The layout is built here; EditableGeneralInfoBox
/// derives from this class and replaces the content with its own.
/// </summary>
public class GeneralInfoBox : ContentView
{
	/// <summary>
	/// Two-way by default, like the color and font properties below, so a page that binds to it
	/// without giving a mode writes back any value set on the box; the inner label bindings keep
	/// the labels' own one-way default.
	/// </summary>
	public static readonly BindableProperty LabelTitleProperty = BindableProperty.Create(nameof(LabelTitle), typeof(string), typeof(GeneralInfoBox), null, BindingMode.TwoWay);
	/// <summary>
	/// One-way by default, unlike the title, so a value set on the box is not written back to the
	/// source of the page's binding.
	/// </summary>
	public static readonly BindableProperty LabelDataProperty = BindableProperty.Create(nameof(LabelData), typeof(string), typeof(GeneralInfoBox), null, BindingMode.OneWay);
	public static readonly BindableProperty TitleColorProperty = BindableProperty.Create(nameof(TitleColor), typeof(Color), typeof(GeneralInfoBox), Palette.PrilalinGray, BindingMode.TwoWay);
	public static readonly BindableProperty DataColorProperty = BindableProperty.Create(nameof(DataColor), typeof(Color), typeof(GeneralInfoBox), Palette.PrilalinBlack, BindingMode.TwoWay);
	public static readonly BindableProperty TitleFontAttributesProperty = BindableProperty.Create(nameof(TitleFontAttributes), typeof(FontAttributes), typeof(GeneralInfoBox), FontAttributes.None, BindingMode.TwoWay);
	public static readonly BindableProperty DataFontAttributesProperty = BindableProperty.Create(nameof(DataFontAttributes), typeof(FontAttributes), typeof(GeneralInfoBox), FontAttributes.Bold, BindingMode.TwoWay);
	/// <summary>
	/// Defaults to word wrap, so a long value makes the row taller instead of being cut off.
	/// </summary>
	public static readonly BindableProperty DataLineBreakModeProperty = BindableProperty.Create(nameof(DataLineBreakMode), typeof(LineBreakMode), typeof(GeneralInfoBox), LineBreakMode.WordWrap);
	/// <summary>
	/// Defaults to null, which leaves the icon hidden through the converter below.
	/// </summary>
	public static readonly BindableProperty ImgSrcProperty = BindableProperty.Create(nameof(ImgSrc), typeof(string), typeof(GeneralInfoBox), null, BindingMode.OneWay);
	/// <summary>
	/// Defaults to an edit icon; a page can bind a different image for the same button.
	/// </summary>
	public static readonly BindableProperty ImgSrcUpdateProperty = BindableProperty.Create(nameof(ImgSrcUpdate), typeof(string), typeof(GeneralInfoBox), "ico_edit.png");
	/// <summary>
	/// False by default, so the update button stays hidden until a page turns it on.
	/// </summary>
	public static readonly BindableProperty CanUpdateProperty = BindableProperty.Create(nameof(CanUpdate), typeof(bool), typeof(GeneralInfoBox), false);
	public static readonly BindableProperty UpdateCommandProperty = BindableProperty.Create(nameof(UpdateCommand), typeof(ICommand), typeof(GeneralInfoBox));
	/// <summary>
	/// Set on the inner box of EditableGeneralInfoBox, whose value the user edits in a popup; the
	/// edited value reaches the page through the outer box's own two-way LabelData binding.
	/// </summary>
	public static readonly BindableProperty TwoWayBindingOnLabelDataProperty = BindableProperty.Create(nameof(TwoWayBindingOnLabelData), typeof(bool), typeof(GeneralInfoBox), false);

	public string LabelTitle
	{
		get => (string)GetValue(LabelTitleProperty);
		set => SetValue(LabelTitleProperty, value);
	}

	public string LabelData
	{
		get => (string)GetValue(LabelDataProperty);
		set => SetValue(LabelDataProperty, value);
	}

	public Color TitleColor
	{
		get => (Color)GetValue(TitleColorProperty);
		set => SetValue(TitleColorProperty, value);
	}

	public Color DataColor
	{
		get => (Color)GetValue(DataColorProperty);
		set => SetValue(DataColorProperty, value);
	}

	public FontAttributes TitleFontAttributes
	{
		get => (FontAttributes)GetValue(TitleFontAttributesProperty);
		set => SetValue(TitleFontAttributesProperty, value);
	}

	public FontAttributes DataFontAttributes
	{
		get => (FontAttributes)GetValue(DataFontAttributesProperty);
		set => SetValue(DataFontAttributesProperty, value);
	}

	public LineBreakMode DataLineBreakMode
	{
		get => (LineBreakMode)GetValue(DataLineBreakModeProperty);
		set => SetValue(DataLineBreakModeProperty, value);
	}

	public string ImgSrc
	{
		get => (string)GetValue(ImgSrcProperty);
		set => SetValue(ImgSrcProperty, value);
	}

	public string ImgSrcUpdate
	{
		get => (string)GetValue(ImgSrcUpdateProperty);
		set => SetValue(ImgSrcUpdateProperty, value);
	}

	public bool CanUpdate
	{
		get => (bool)GetValue(CanUpdateProperty);
		set => SetValue(CanUpdateProperty, value);
	}

	public ICommand UpdateCommand
	{
		get => (ICommand)GetValue(UpdateCommandProperty);
		set => SetValue(UpdateCommandProperty, value);
	}

	public bool TwoWayBindingOnLabelData
	{
		get => (bool)GetValue(TwoWayBindingOnLabelDataProperty);
		set => SetValue(TwoWayBindingOnLabelDataProperty, value);
	}

	public GeneralInfoBox()
	{
		var icon = new Image { HeightRequest = 24, WidthRequest = 24, VerticalOptions = LayoutOptions.Center };
		icon.SetBinding(Image.SourceProperty, new Binding(nameof(ImgSrc), source: this));
		// Visibility follows IsNotNullOrEmptyConverter applied to ImgSrc, so a row without an icon
		// shows no empty image slot.
		icon.SetBinding(IsVisibleProperty, new Binding(nameof(ImgSrc), source: this, converter: new Converters.IsNotNullOrEmptyConverter()));

		// Font sizes are fixed here, 14 for the title and 16 for the data, while colors and
		// attributes come from the properties.
		var title = new Label { FontSize = 14 };
		title.SetBinding(Label.TextProperty, new Binding(nameof(LabelTitle), source: this));
		title.SetBinding(Label.TextColorProperty, new Binding(nameof(TitleColor), source: this));
		title.SetBinding(Label.FontAttributesProperty, new Binding(nameof(TitleFontAttributes), source: this));

		var data = new Label { FontSize = 16 };
		data.SetBinding(Label.TextProperty, new Binding(nameof(LabelData), source: this));
		data.SetBinding(Label.TextColorProperty, new Binding(nameof(DataColor), source: this));
		data.SetBinding(Label.FontAttributesProperty, new Binding(nameof(DataFontAttributes), source: this));
		data.SetBinding(Label.LineBreakModeProperty, new Binding(nameof(DataLineBreakMode), source: this));

		// Because it is an ImageButton with a bound Command, it is disabled whenever
		// UpdateCommand's CanExecute returns false.
		var update = new ImageButton { HeightRequest = 24, WidthRequest = 24, VerticalOptions = LayoutOptions.Center };
		update.SetBinding(ImageButton.SourceProperty, new Binding(nameof(ImgSrcUpdate), source: this));
		update.SetBinding(ImageButton.CommandProperty, new Binding(nameof(UpdateCommand), source: this));
		update.SetBinding(IsVisibleProperty, new Binding(nameof(CanUpdate), source: this));

		// Puts the title above the data and centers the pair against the icon and the button,
		// whatever height the wrapped data takes.
		var texts = new VerticalStackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center, Children = { title, data } };
		// Only the middle column stretches, so the icon and the update button keep their sizes at
		// the two edges.
		var grid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection(
				new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto)),
			ColumnSpacing = 10,
		};
		grid.Add(icon, 0);
		grid.Add(texts, 1);
		grid.Add(update, 2);
		Content = grid;
	}
}
