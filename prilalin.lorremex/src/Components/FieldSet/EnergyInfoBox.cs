/*
 * Builds an icon-and-text block in code. Three bindable properties feed an image and two labels
 * through bindings whose source is the view itself. A page can therefore set Title, Explanation
 * and ImgSrc like any XAML property, and the children follow each change.
 */
using prilalin.lorremex.Resources.Styles;

namespace prilalin.lorremex.Components.FieldSet;

/// <summary>
/// An explained energy feature: an icon beside a bold title and its explanation.
/// </summary>
public class EnergyInfoBox : ContentView
{
	public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(EnergyInfoBox));
	public static readonly BindableProperty ExplanationProperty = BindableProperty.Create(nameof(Explanation), typeof(string), typeof(EnergyInfoBox));
	public static readonly BindableProperty ImgSrcProperty = BindableProperty.Create(nameof(ImgSrc), typeof(string), typeof(EnergyInfoBox));

	public string Title
	{
		get => (string)GetValue(TitleProperty);
		set => SetValue(TitleProperty, value);
	}

	public string Explanation
	{
		get => (string)GetValue(ExplanationProperty);
		set => SetValue(ExplanationProperty, value);
	}

	public string ImgSrc
	{
		get => (string)GetValue(ImgSrcProperty);
		set => SetValue(ImgSrcProperty, value);
	}

	public EnergyInfoBox()
	{
		// Pinned to the top, so a long explanation makes the text column grow downward while the
		// icon stays level with the title.
		var icon = new Image { HeightRequest = 32, WidthRequest = 32, VerticalOptions = LayoutOptions.Start };
		icon.SetBinding(Image.SourceProperty, new Binding(nameof(ImgSrc), source: this));

		var title = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold, TextColor = Palette.PrilalinBlack };
		title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));

		var explanation = new Label { FontSize = 14, TextColor = Palette.PrilalinGray };
		explanation.SetBinding(Label.TextProperty, new Binding(nameof(Explanation), source: this));

		// The auto column takes the icon's 32 units, and the star column gives the rest of the
		// width to the title and explanation.
		var grid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star)),
			ColumnSpacing = 10,
		};
		grid.Add(icon, 0);
		grid.Add(new VerticalStackLayout { Spacing = 4, Children = { title, explanation } }, 1);
		Content = grid;
	}
}
