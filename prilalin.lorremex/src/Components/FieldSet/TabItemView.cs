/*
 * Draws a tab header whose label style follows IsSelected. A change to IsSelected calls
 * OnIsSelectedChanged. That callback calls UpdateLook, which sets the label's weight and colour in
 * code, while Name reaches the label through a binding.
 */
using prilalin.lorremex.Resources.Styles;

namespace prilalin.lorremex.Components.FieldSet;

/// <summary>
/// The header of one tab: its name, bold and blue while the tab is selected, gray otherwise.
/// </summary>
public class TabItemView : ContentView
{
	public static readonly BindableProperty NameProperty = BindableProperty.Create(nameof(Name), typeof(string), typeof(TabItemView));
	public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(TabItemView), false, propertyChanged: OnIsSelectedChanged);

	private readonly Label _label;

	public string Name
	{
		get => (string)GetValue(NameProperty);
		set => SetValue(NameProperty, value);
	}

	public bool IsSelected
	{
		get => (bool)GetValue(IsSelectedProperty);
		set => SetValue(IsSelectedProperty, value);
	}

	public TabItemView()
	{
		_label = new Label
		{
			FontSize = 14,
			HorizontalTextAlignment = TextAlignment.Center,
			VerticalTextAlignment = TextAlignment.Center,
			LineBreakMode = LineBreakMode.TailTruncation,
		};
		_label.SetBinding(Label.TextProperty, new Binding(nameof(Name), source: this));
		Padding = new Thickness(5, 10);
		Content = _label;
		// The callback does not run for the default false, so this call gives a new header its
		// gray, regular style.
		UpdateLook();
	}

	private static void OnIsSelectedChanged(BindableObject bindable, object oldValue, object newValue)
	{
		((TabItemView)bindable).UpdateLook();
	}

	/// <summary>
	/// A selected tab is bold and blue; any other tab is regular and gray.
	/// </summary>
	private void UpdateLook()
	{
		_label.FontAttributes = IsSelected ? FontAttributes.Bold : FontAttributes.None;
		_label.TextColor = IsSelected ? Palette.PrilalinBlue : Palette.PrilalinGray;
	}
}
