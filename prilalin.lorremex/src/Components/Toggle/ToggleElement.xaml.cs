/*
 * Packages a toggle as a reusable content view: bindable properties carry its state, label, image
 * and colors, and switch changes are forwarded to a bound command. The control itself is the
 * command parameter, used for both CanExecute and Execute, so a handler can read ToggleValue or
 * other properties from it.
 */
using System.Windows.Input;

namespace prilalin.lorremex.Components.Toggle;

public partial class ToggleElement : ContentView
{
    public ToggleElement()
    {
        // Builds the markup-defined tree and attaches its event handlers, including
        // toggleSwitch_Toggled. It must run before any named child is used.
        InitializeComponent();
    }

    #region Properties

    /// <summary>
    /// Defaults to false and binds TwoWay by default, so a binding with no explicit mode writes
    /// changes made in the control back to its source.
    /// </summary>
    public static readonly BindableProperty ToggleValueProperty = BindableProperty.Create(
        nameof(ToggleValue),
        typeof(bool),
        typeof(ToggleElement),
        false,
        BindingMode.TwoWay);

    private bool _lastToggled;

    public bool ToggleValue
    {
        get => (bool)GetValue(ToggleValueProperty);
        set => SetValue(ToggleValueProperty, value);
    }

    public static readonly BindableProperty TextProperty = BindableProperty.Create(
        nameof(Text),
        typeof(string),
        typeof(ToggleElement),
        null,
        BindingMode.TwoWay);

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public static readonly BindableProperty ImgSrcProperty = BindableProperty.Create(
        nameof(ImgSrc),
        typeof(string),
        typeof(ToggleElement),
        null,
        BindingMode.OneWay);

    public string ImgSrc
    {
        get => (string)GetValue(ImgSrcProperty);
        set => SetValue(ImgSrcProperty, value);
    }

    /// <summary>
    /// The width is a string, not a number, and defaults to "32" when unset.
    /// </summary>
    public static readonly BindableProperty ImgWidthProperty = BindableProperty.Create(
        nameof(ImgWidth),
        typeof(string),
        typeof(ToggleElement),
        "32",
        BindingMode.OneWay);

    public string ImgWidth
    {
        get => (string)GetValue(ImgWidthProperty);
        set => SetValue(ImgWidthProperty, value);
    }

    public static readonly BindableProperty ToggleColorProperty = BindableProperty.Create(
        nameof(ToggleColor),
        typeof(Color),
        typeof(ToggleElement),
        null,
        BindingMode.OneWay);

    public Color? ToggleColor
    {
        // Color is a reference type, so when the property is unset this cast yields the null
        // default rather than throwing.
        get => (Color)GetValue(ToggleColorProperty);
        set => SetValue(ToggleColorProperty, value);
    }

    public static readonly BindableProperty ImgColorProperty = BindableProperty.Create(
        nameof(ImgColor),
        typeof(Color),
        typeof(ToggleElement),
        null,
        BindingMode.OneWay);

    public Color? ImgColor
    {
        get => (Color)GetValue(ImgColorProperty);
        set => SetValue(ImgColorProperty, value);
    }

    public static readonly BindableProperty ThumbColorProperty = BindableProperty.Create(
        nameof(ThumbColor),
        typeof(Color),
        typeof(ToggleElement),
        null,
        BindingMode.OneWay);

    public Color? ThumbColor
    {
        get => (Color)GetValue(ThumbColorProperty);
        set => SetValue(ThumbColorProperty, value);
    }

    public static readonly BindableProperty ToggleCommandProperty = BindableProperty.Create(
        nameof(ToggleCommand),
        typeof(ICommand),
        typeof(ToggleElement),
        null,
        BindingMode.OneWay);

    public ICommand ToggleCommand
    {
        get => (ICommand)GetValue(ToggleCommandProperty);
        set => SetValue(ToggleCommandProperty, value);
    }

    #endregion

    /// <summary>
    /// Runs on each switch change. Nothing happens when no command is bound or CanExecute returns
    /// false. The new value in e is not passed on, so the command must read the state from the
    /// control.
    /// </summary>
    private void toggleSwitch_Toggled(object sender, ToggledEventArgs e)
    {
        if (ToggleCommand is not null && ToggleCommand.CanExecute(this))
        {
            ToggleCommand.Execute(this);
        }
    }
}
