/*
 * Wraps a radio button in a reusable MAUI view, exposing its label, sub-label, image, colour,
 * group name and state flags as bindable properties that pages can bind to. InitializeComponent
 * loads the paired markup. The checked-changed handler runs an optional async command whenever the
 * inner radio button becomes checked.
 */
using CommunityToolkit.Mvvm.Input;

namespace prilalin.lorremex.Components.RadioButtons;

public partial class PrilalinRadioButton : ContentView
{
    /// <summary>
    /// Two-way by default, so a bound view model sees the user's selection without declaring the
    /// mode in its binding.
    /// </summary>
    public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(
        nameof(IsChecked), typeof(bool), typeof(PrilalinRadioButton), default(bool), BindingMode.TwoWay);

    public static readonly BindableProperty LabelProperty = BindableProperty.Create(
        nameof(Label), typeof(string), typeof(PrilalinRadioButton), default(string));

    public static readonly BindableProperty GroupNameProperty = BindableProperty.Create(
        nameof(GroupName), typeof(string), typeof(PrilalinRadioButton), default(string));

    public static readonly BindableProperty IsRadioDisabledProperty = BindableProperty.Create(
        nameof(IsRadioDisabled), typeof(bool), typeof(PrilalinRadioButton), default(bool), BindingMode.TwoWay);

    public static readonly BindableProperty SubLabelProperty = BindableProperty.Create(
        nameof(SubLabel), typeof(string), typeof(PrilalinRadioButton), default(string));

    /// <summary>
    /// Defaults to true, unlike the other bool flags, which default to false.
    /// </summary>
    public static readonly BindableProperty IsOptionAllowedProperty = BindableProperty.Create(
        nameof(IsOptionAllowed), typeof(bool), typeof(PrilalinRadioButton), true, BindingMode.TwoWay);
    
    public static readonly BindableProperty ImgSrcProperty = BindableProperty.Create(
        nameof(ImgSrc), typeof(string), typeof(PrilalinRadioButton), default(string));
    
    /// <summary>
    /// The default colour is parsed from a hex string once, when the static field is initialised.
    /// </summary>
    public static readonly BindableProperty ImgColorProperty = BindableProperty.Create(
        nameof(ImgColor), typeof(Color), typeof(PrilalinRadioButton), defaultValue: Color.FromArgb("000000"));

    /// <summary>
    /// Optional. When it is null, checking the button runs nothing.
    /// </summary>
    public static readonly BindableProperty ExecuteWhenEnableCommandProperty = BindableProperty.Create(
        nameof(ExecuteWhenEnableCommand), typeof(IAsyncRelayCommand), typeof(PrilalinRadioButton), default(IAsyncRelayCommand));

    /// <summary>
    /// Like the other wrappers, this reads and writes through the bindable property store, so
    /// bindings and styles see every change.
    /// </summary>
    public bool IsChecked
    {
        get => (bool)GetValue(IsCheckedProperty);
        set => SetValue(IsCheckedProperty, value);
    }

    public string Label
    {
        get => (string)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public string GroupName
    {
        get => (string)GetValue(GroupNameProperty);
        set => SetValue(GroupNameProperty, value);
    }

    public bool IsRadioDisabled
    {
        get => (bool)GetValue(IsRadioDisabledProperty);
        set => SetValue(IsRadioDisabledProperty, value);
    }
    
    public string SubLabel
    {
        get => (string)GetValue(SubLabelProperty);
        set => SetValue(SubLabelProperty, value);
    }

    public bool IsOptionAllowed
    {
        get => (bool)GetValue(IsOptionAllowedProperty);
        set => SetValue(IsOptionAllowedProperty, value);
    }

    public string ImgSrc
    {
        get => (string)GetValue(ImgSrcProperty);
        set => SetValue(ImgSrcProperty, value);
    }
    
    public Color ImgColor
    {
        get => (Color)GetValue(ImgColorProperty);
        set => SetValue(ImgColorProperty, value);
    }

    public IAsyncRelayCommand ExecuteWhenEnableCommand
    {
        get => (IAsyncRelayCommand)GetValue(ExecuteWhenEnableCommandProperty);
        set => SetValue(ExecuteWhenEnableCommandProperty, value);
    }

    /// <summary>
    /// InitializeComponent must run first so that the markup's elements exist before anything uses
    /// them.
    /// </summary>
    public PrilalinRadioButton()
    {
        InitializeComponent();
    }
    
    /// <summary>
    /// async void because event handlers must return void. Nothing here catches an exception thrown
    /// by the command.
    /// </summary>
    private async void RadioButton_OnCheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        // Only the change to checked runs the command. If the user picks another button in the
        // same group, this one's event arrives with e.Value false and is ignored.
        if (ExecuteWhenEnableCommand != null && e.Value)
        {
            // The command receives no parameter.
            await ExecuteWhenEnableCommand.ExecuteAsync(null);
        }
    }
}
