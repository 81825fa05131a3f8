/*
 * Draws one segment of a segmented control. Its look is not bound but set in code. Changes to
 * IsSelected or TextSelectedColor call a static callback, which calls UpdateLook. UpdateLook
 * restyles the border and label that the constructor kept in fields. Text and TapCommand reach the
 * label and the tap recognizer through ordinary bindings, so they need no callback.
 */
using System.Windows.Input;
using prilalin.lorremex.Resources.Styles;

namespace prilalin.lorremex.Components.FieldSet;

/// <summary>
/// One segment of a segmented control: the selected segment has a white background and its text in
/// TextSelectedColor, the others are gray on the control's background. A tap runs TapCommand.
/// </summary>
public class SegmentedControlButton : ContentView
{
	public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SegmentedControlButton));
	/// <summary>
	/// The colour change handler is set here so that changing the selected colour restyles a
	/// segment that is already selected.
	/// </summary>
	public static readonly BindableProperty TextSelectedColorProperty = BindableProperty.Create(nameof(TextSelectedColor), typeof(Color), typeof(SegmentedControlButton), Palette.PrilalinBlack, propertyChanged: OnLookChanged);
	public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(SegmentedControlButton), false, propertyChanged: OnLookChanged);
	public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(SegmentedControlButton));

	/// <summary>
	/// These are kept as fields only so that UpdateLook can restyle them after construction.
	/// </summary>
	private readonly Label _label;
	private readonly Border _border;

	public string Text
	{
		get => (string)GetValue(TextProperty);
		set => SetValue(TextProperty, value);
	}

	public Color TextSelectedColor
	{
		get => (Color)GetValue(TextSelectedColorProperty);
		set => SetValue(TextSelectedColorProperty, value);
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

	public SegmentedControlButton()
	{
		_label = new Label
		{
			FontAttributes = FontAttributes.Bold,
			FontSize = 14,
			HorizontalTextAlignment = TextAlignment.Center,
			VerticalTextAlignment = TextAlignment.Center,
			LineBreakMode = LineBreakMode.TailTruncation,
		};
		_label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));

		var tap = new TapGestureRecognizer();
		tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(TapCommand), source: this));

		_border = new Border
		{
			StrokeThickness = 0,
			StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 6 },
			Padding = new Thickness(5, 8),
			Content = _label,
		};
		_border.GestureRecognizers.Add(tap);

		Content = _border;
		// Property-changed callbacks do not fire for default values. Without this call, a new
		// segment would show no background and the label's default text colour until IsSelected or
		// TextSelectedColor changes.
		UpdateLook();
	}

	private static void OnLookChanged(BindableObject bindable, object oldValue, object newValue)
	{
		((SegmentedControlButton)bindable).UpdateLook();
	}

	private void UpdateLook()
	{
		// For example, with IsSelected true and TextSelectedColor left at its default, the segment
		// shows black text on white. With IsSelected false it shows gray text on a transparent
		// background, so the control behind it shows through.
		_border.BackgroundColor = IsSelected ? Palette.PrilalinWhite : Palette.PrilalinTransparent;
		_label.TextColor = IsSelected ? TextSelectedColor : Palette.PrilalinGray;
	}
}
