/*
 * Wraps an Entry with a caption and a rounded border. Each bindable property of this view is
 * forwarded to the inner Entry through a binding whose source is this view. Text travels both
 * ways, so the chain runs view model ↔ Text ↔ Entry.Text. When the Entry loses the focus,
 * UnfocusedCommand receives the current Text. That lets a caller act on finished input, not on
 * each keystroke.
 */
using System.Windows.Input;
using prilalin.lorremex.Resources.Styles;

namespace prilalin.lorremex.Components.FieldSet;

/// <summary>
/// A text field with its caption above it. Text binds two-way by default; UnfocusedCommand runs,
/// with the text as parameter, when the field loses the focus.
/// </summary>
public class PrilalinEntry : ContentView
{
	/// <summary>
	/// TwoWay is the default mode, so a page that binds Text without naming a mode still gets the
	/// typed text written back to its source.
	/// </summary>
	public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(PrilalinEntry), null, BindingMode.TwoWay);
	public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(PrilalinEntry));
	public static readonly BindableProperty TopLabelProperty = BindableProperty.Create(nameof(TopLabel), typeof(string), typeof(PrilalinEntry));
	/// <summary>
	/// The caption is black unless TopLabelTextColor is set.
	/// </summary>
	public static readonly BindableProperty TopLabelTextColorProperty = BindableProperty.Create(nameof(TopLabelTextColor), typeof(Color), typeof(PrilalinEntry), Palette.PrilalinBlack);
	public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(PrilalinEntry), Keyboard.Default);
	public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(PrilalinEntry), false);
	public static readonly BindableProperty UnfocusedCommandProperty = BindableProperty.Create(nameof(UnfocusedCommand), typeof(ICommand), typeof(PrilalinEntry));

	public string Text
	{
		get => (string)GetValue(TextProperty);
		set => SetValue(TextProperty, value);
	}

	public string Placeholder
	{
		get => (string)GetValue(PlaceholderProperty);
		set => SetValue(PlaceholderProperty, value);
	}

	public string TopLabel
	{
		get => (string)GetValue(TopLabelProperty);
		set => SetValue(TopLabelProperty, value);
	}

	public Color TopLabelTextColor
	{
		get => (Color)GetValue(TopLabelTextColorProperty);
		set => SetValue(TopLabelTextColorProperty, value);
	}

	public Keyboard Keyboard
	{
		get => (Keyboard)GetValue(KeyboardProperty);
		set => SetValue(KeyboardProperty, value);
	}

	public bool IsPassword
	{
		get => (bool)GetValue(IsPasswordProperty);
		set => SetValue(IsPasswordProperty, value);
	}

	public ICommand UnfocusedCommand
	{
		get => (ICommand)GetValue(UnfocusedCommandProperty);
		set => SetValue(UnfocusedCommandProperty, value);
	}

	public PrilalinEntry()
	{
		var topLabel = new Label { FontSize = 14 };
		topLabel.SetBinding(Label.TextProperty, new Binding(nameof(TopLabel), source: this));
		topLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(TopLabelTextColor), source: this));
		// The caption's visibility follows TopLabel through IsNotNullOrEmptyConverter, so a field
		// without a caption does not show an empty label above the box.
		topLabel.SetBinding(IsVisibleProperty, new Binding(nameof(TopLabel), source: this, converter: new Converters.IsNotNullOrEmptyConverter()));

		var entry = new Entry { TextColor = Palette.PrilalinBlack };
		// This binding names TwoWay explicitly. Without it, typing in the Entry would not reach
		// Text, and so it would not reach the page's binding either.
		entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
		entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(Placeholder), source: this));
		entry.SetBinding(InputView.KeyboardProperty, new Binding(nameof(Keyboard), source: this));
		entry.SetBinding(Entry.IsPasswordProperty, new Binding(nameof(IsPassword), source: this));
		// The handler reads the Text property rather than the Entry. The two-way binding has
		// already copied the typed text there, so both hold the same string.
		entry.Unfocused += (sender, e) =>
		{
			// With no command bound, the null-conditional yields null, which is not true, so
			// nothing runs. A command whose CanExecute returns false is skipped as well.
			if (UnfocusedCommand?.CanExecute(Text) == true)
			{
				UnfocusedCommand.Execute(Text);
			}
		};

		var border = new Border
		{
			Stroke = Palette.PrilalinLightGray,
			StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 8 },
			Padding = new Thickness(10, 0),
			Content = entry,
		};

		// The caption sits 5 units above the bordered Entry.
		Content = new VerticalStackLayout { Spacing = 5, Children = { topLabel, border } };
	}
}
