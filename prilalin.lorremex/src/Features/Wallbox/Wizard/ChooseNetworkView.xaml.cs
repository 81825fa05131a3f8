/*
 * A selectable tile for one choice in a wizard step. Bindable properties pass an icon source,
 * label text and two commands with their parameters to the XAML, while IsBlocked and IsSelected
 * decide the border and text colours. Both state properties send their change callbacks to
 * SetColor, which also runs once after InitializeComponent, so the first look matches the default
 * state. Colours are looked up by key in the application's resources, so those keys must exist
 * there.
 */
using System.Windows.Input;

namespace prilalin.lorremex.Features.Wallbox.Wizard;

public partial class ChooseNetworkView : ContentView
{
    /// <summary>
    /// Defaults to false and binds two-way. Any change repaints the tile through SetColor.
    /// </summary>
    public static readonly BindableProperty IsBlockedProperty = BindableProperty.Create(nameof(IsBlocked), typeof(bool), typeof(ChooseNetworkView), default(bool), BindingMode.TwoWay, propertyChanged: OnIsBlockedPropertyChanged);

    /// <summary>
    /// Defaults to false and binds two-way. Any change repaints the tile, but a blocked tile
    /// ignores it.
    /// </summary>
    public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(ChooseNetworkView), default(bool), BindingMode.TwoWay, propertyChanged: OnIsSelectedPropertyChanged);

    public bool IsBlocked
    {
        get { return (bool)GetValue(IsBlockedProperty); }
        set { SetValue(IsBlockedProperty, value); }
    }

    public bool IsSelected
    {
        get { return (bool)GetValue(IsSelectedProperty); }
        set { SetValue(IsSelectedProperty, value); }
    }

    public ICommand InfoCommand
    {
        get => (ICommand)GetValue(InfoCommandProperty);
        set => SetValue(InfoCommandProperty, value);
    }

    public object InfoCommandParameter
    {
        get => GetValue(InfoCommandParameterProperty);
        set => SetValue(InfoCommandParameterProperty, value);
    }

    /// <summary>
    /// One-way: the view only reads the command and its parameter from the binding source.
    /// </summary>
    public static readonly BindableProperty InfoCommandProperty = BindableProperty.Create(nameof(InfoCommand), typeof(ICommand), typeof(ChooseNetworkView), null, BindingMode.OneWay);
    public static readonly BindableProperty InfoCommandParameterProperty = BindableProperty.Create(nameof(InfoCommandParameter), typeof(object), typeof(ChooseNetworkView), null, BindingMode.OneWay);

    public string IcoSrc
    {
        get => (string)GetValue(IcoSrcProperty);
        set => SetValue(IcoSrcProperty, value);
    }

    /// <summary>
    /// Icon source held as a string and bound two-way.
    /// </summary>
    public static readonly BindableProperty IcoSrcProperty = BindableProperty.Create(nameof(IcoSrc), typeof(string), typeof(ChooseNetworkView), null, BindingMode.TwoWay);

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    /// <summary>
    /// Label text, bound two-way.
    /// </summary>
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ChooseNetworkView), null, BindingMode.TwoWay);

    public ICommand SelectCommand
    {
        get => (ICommand)GetValue(SelectCommandProperty);
        set => SetValue(SelectCommandProperty, value);
    }

    public object SelectCommandParameter
    {
        get => GetValue(SelectCommandParameterProperty);
        set => SetValue(SelectCommandParameterProperty, value);
    }

    /// <summary>
    /// One-way: the view only reads the command and its parameter from the binding source.
    /// </summary>
    public static readonly BindableProperty SelectCommandProperty = BindableProperty.Create(nameof(SelectCommand), typeof(ICommand), typeof(ChooseNetworkView), null, BindingMode.OneWay);
    public static readonly BindableProperty SelectCommandParameterProperty = BindableProperty.Create(nameof(SelectCommandParameter), typeof(object), typeof(ChooseNetworkView), null, BindingMode.OneWay);

    public ChooseNetworkView()
    {
        InitializeComponent();
        // Property callbacks fire only on change, and both flags start false, so this call gives
        // the unselected look from the start.
        SetColor();
    }

    void SetColor()
    {
        // Skips painting while any named element from the XAML is still unassigned, so an early
        // callback does nothing instead of throwing.
        if (borderExternal is null || borderInternal is null || labelText is null)
            return;

        // Blocked takes precedence over selected. With IsBlocked true and IsSelected true, both
        // borders are hidden and the text turns light gray.
        if (IsBlocked)
        {
            borderExternal.Stroke = Colors.Transparent;
            borderInternal.Stroke = Colors.Transparent;
            // The lookup takes the first merged dictionary, then the first dictionary merged into
            // that one, and indexes it by key. The "as Color" cast gives null if the entry is not
            // a Color.
            labelText.TextColor = Application.Current.Resources.MergedDictionaries.FirstOrDefault()
                                                                                  .MergedDictionaries
                                                                                  .FirstOrDefault()["PrilalinLightGray"] as Color;
        }
        else if (IsSelected)
        {
            // Selected look: light blue outer border, with the inner border and the text in blue.
            borderExternal.Stroke = Application.Current.Resources.MergedDictionaries.FirstOrDefault()
                                                                                     .MergedDictionaries
                                                                                     .FirstOrDefault()["PrilalinLightBlue"] as Color;

            borderInternal.Stroke = Application.Current.Resources.MergedDictionaries.FirstOrDefault()
                                                                                     .MergedDictionaries
                                                                                     .FirstOrDefault()["PrilalinBlue"] as Color;

            labelText.TextColor = Application.Current.Resources.MergedDictionaries.FirstOrDefault()
                                                                                    .MergedDictionaries
                                                                                    .FirstOrDefault()["PrilalinBlue"] as Color;
        }
        else
        {
            // Idle look: light gray outer border, no inner border and gray text.
            borderExternal.Stroke = Application.Current.Resources.MergedDictionaries.FirstOrDefault()
                                                                                     .MergedDictionaries
                                                                                     .FirstOrDefault()["PrilalinLightGray"] as Color;

            borderInternal.Stroke = Colors.Transparent;

            labelText.TextColor = Application.Current.Resources.MergedDictionaries.FirstOrDefault()
                                                                                    .MergedDictionaries
                                                                                    .FirstOrDefault()["PrilalinGray"] as Color;
        }
    }

    /// <summary>
    /// The null-forgiving cast relies on this callback being registered only for ChooseNetworkView
    /// properties.
    /// </summary>
    static void OnIsBlockedPropertyChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        (bindable as ChooseNetworkView)!.SetColor();
    }

    /// <summary>
    /// Same repaint as for IsBlocked, because the colours depend on both flags together.
    /// </summary>
    static void OnIsSelectedPropertyChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        (bindable as ChooseNetworkView)!.SetColor();
    }
}
