/*
 * Shows a caption above its value. The constructor builds two labels and binds their Text to this
 * view's own Label and Description properties, so any later change to either property, set
 * directly or through a binding, shows at once. Neither property has a default, so until one is
 * set its label stays empty.
 */
using prilalin.lorremex.Resources.Styles;

namespace prilalin.lorremex.Components.FieldSet;

/// <summary>
/// A read-only field: a gray caption (Label) above its value (Description).
/// </summary>
public class LabelDescriptionView : ContentView
{
	public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(LabelDescriptionView));
	public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(nameof(Description), typeof(string), typeof(LabelDescriptionView));

	public string Label
	{
		get => (string)GetValue(LabelProperty);
		set => SetValue(LabelProperty, value);
	}

	public string Description
	{
		get => (string)GetValue(DescriptionProperty);
		set => SetValue(DescriptionProperty, value);
	}

	public LabelDescriptionView()
	{
		// The controls are named in full because, inside this class, Label names the string
		// property and not the control type.
		var caption = new Microsoft.Maui.Controls.Label { FontSize = 14, TextColor = Palette.PrilalinGray };
		caption.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, new Binding(nameof(Label), source: this));

		var description = new Microsoft.Maui.Controls.Label { FontSize = 16, TextColor = Palette.PrilalinBlack };
		description.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, new Binding(nameof(Description), source: this));

		Content = new VerticalStackLayout { Spacing = 2, Children = { caption, description } };
	}
}
