/*
 * Exposes settings for a pair of buttons as bindable properties: a command and a label for each,
 * whether the bottom button is shown, and whether the top button is enabled. Each property wraps
 * GetValue and SetValue on its static BindableProperty. None registers a change callback, so
 * setting a value runs no code in this class.
 */
using Microsoft.Maui.Controls;
using System.Windows.Input;

namespace prilalin.lorremex.Components.FieldSet;

public partial class BottomButtonsView : ContentView
{
    /// <summary>
    /// Defaults to null, so the property holds no command until one is set or bound.
    /// </summary>
    public static readonly BindableProperty TopButtonCommandProperty = BindableProperty.Create(nameof(TopButtonCommand), typeof(ICommand), typeof(BottomButtonsView), null, propertyChanged: null);
    public ICommand TopButtonCommand
    {
        get => (ICommand)GetValue(TopButtonCommandProperty);
        set => SetValue(TopButtonCommandProperty, value);
    }

    public static readonly BindableProperty BottomButtonCommandProperty = BindableProperty.Create(nameof(BottomButtonCommand), typeof(ICommand), typeof(BottomButtonsView), null, propertyChanged: null);
    public ICommand BottomButtonCommand
    {
        get => (ICommand)GetValue(BottomButtonCommandProperty);
        set => SetValue(BottomButtonCommandProperty, value);
    }

    /// <summary>
    /// The default label is looked up through Localizator once, when the static field is
    /// initialized, so every instance shares that string as its default.
    /// </summary>
    public static readonly BindableProperty TopButtonTextProperty = BindableProperty.Create(nameof(TopButtonText), typeof(string), typeof(BottomButtonsView), lorremex.Localizations.Localizator.Instance["Save"], defaultBindingMode: BindingMode.TwoWay, propertyChanged: null);
    public string TopButtonText
    {
        get => (string)GetValue(TopButtonTextProperty);
        set => SetValue(TopButtonTextProperty, value);
    }

    /// <summary>
    /// Like the top label, this default is looked up once, under "Cancel".
    /// </summary>
    public static readonly BindableProperty BottomButtonTextProperty = BindableProperty.Create(nameof(BottomButtonText), typeof(string), typeof(BottomButtonsView), lorremex.Localizations.Localizator.Instance["Cancel"], defaultBindingMode: BindingMode.TwoWay, propertyChanged: null);
    public string BottomButtonText
    {
        get => (string)GetValue(BottomButtonTextProperty);
        set => SetValue(BottomButtonTextProperty, value);
    }

    /// <summary>
    /// TwoWay by default, so a binding on this flag also writes changes made on the view back to
    /// its source.
    /// </summary>
    public static readonly BindableProperty IsBottomButtonVisibleProperty = BindableProperty.Create(nameof(IsBottomButtonVisible), typeof(bool), typeof(BottomButtonsView), true, defaultBindingMode: BindingMode.TwoWay, propertyChanged: null);
    public bool IsBottomButtonVisible
    {
        get => (bool)GetValue(IsBottomButtonVisibleProperty);
        set => SetValue(IsBottomButtonVisibleProperty, value);
    }

    public static readonly BindableProperty IsTopButtonEnabledProperty = BindableProperty.Create(nameof(IsTopButtonEnabled), typeof(bool), typeof(BottomButtonsView), true, defaultBindingMode: BindingMode.TwoWay, propertyChanged: null);
    public bool IsTopButtonEnabled
    {
        get => (bool)GetValue(IsTopButtonEnabledProperty);
        set => SetValue(IsTopButtonEnabledProperty, value);
    }

    /// <summary>
    /// InitializeComponent loads the view's declared layout.
    /// </summary>
    public BottomButtonsView()
    {
        InitializeComponent();
    }
}
