/*
 * A MAUI content view that holds six bindable values: title text and colour, data text, font
 * attributes for title and data, and an image source string. Each CLR property reads and writes
 * the bindable-property store, so bindings and styles can set these values. Its layout is built
 * from its XAML by InitializeComponent in the constructor.
 */
using prilalin.lorremex.services;
using Microsoft.Maui.Controls.Xaml;

// To learn more about using XAML, see https://github.com/dotnet/maui/wiki/Xaml-Overview
// Siehe auch https://learn.microsoft.com/de-de/dotnet/maui/xaml/?view=net-maui-8.0

namespace prilalin.lorremex.Components.FieldSet;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AlternativeInfoBox : ContentView
{
	/// <summary>
	/// Title and title colour default to null and bind two-way, so a change made on the view is
	/// pushed back to the bound source.
	/// </summary>
	public static readonly BindableProperty LabelTitleProperty = BindableProperty.Create(nameof(LabelTitle), typeof(string), typeof(GeneralInfoBox), null, BindingMode.TwoWay);
	public static readonly BindableProperty TitleColorProperty = BindableProperty.Create(nameof(TitleColor), typeof(Color), typeof(GeneralInfoBox), null, BindingMode.TwoWay);
	/// <summary>
	/// Data text and image source bind one-way, from source to view only.
	/// </summary>
	public static readonly BindableProperty LabelDataProperty = BindableProperty.Create(nameof(LabelData), typeof(string), typeof(GeneralInfoBox), null, BindingMode.OneWay);
	/// <summary>
	/// Both font-attribute properties default to FontAttributes.None, giving plain text until set.
	/// </summary>
	public static readonly BindableProperty DataFontAttributesProperty = BindableProperty.Create(nameof(DataFontAttributes), typeof(FontAttributes), typeof(GeneralInfoBox), FontAttributes.None, BindingMode.TwoWay);
	public static readonly BindableProperty TitleFontAttributesProperty = BindableProperty.Create(nameof(TitleFontAttributes), typeof(FontAttributes), typeof(GeneralInfoBox), FontAttributes.None, BindingMode.TwoWay);
	public static readonly BindableProperty ImgSrcProperty = BindableProperty.Create(nameof(ImgSrc), typeof(string), typeof(GeneralInfoBox), null, BindingMode.OneWay);

	public string LabelTitle
	{
		// The getter only casts the stored value; change notification comes from SetValue.
		get => (string)GetValue(LabelTitleProperty);
		set => SetValue(LabelTitleProperty, value);
	}

	public Color TitleColor
	{
		get => (Color)GetValue(TitleColorProperty);
		set => SetValue(TitleColorProperty, value);
	}

	public string LabelData
	{
		get => (string)GetValue(LabelDataProperty);
		set => SetValue(LabelDataProperty, value);
	}

	public FontAttributes DataFontAttributes
	{
		get => (FontAttributes)GetValue(DataFontAttributesProperty);
		set => SetValue(DataFontAttributesProperty, value);
	}

	public FontAttributes TitleFontAttributes
	{
		get => (FontAttributes)GetValue(TitleFontAttributesProperty);
		set => SetValue(TitleFontAttributesProperty, value);
	}

	public string ImgSrc
	{
		get => (string)GetValue(ImgSrcProperty);
		set => SetValue(ImgSrcProperty, value);
	}

	public AlternativeInfoBox()
	{
		// Builds the child elements from the compiled XAML, so this call must come first in the
		// constructor.
		InitializeComponent();
	}
}
