/*
 * A MAUI view around an inner RadioButton with two-way bindable IsChecked and
 * CheckedChangedCommand properties and a one-way LabelText. Tapping the view checks the inner
 * button. When a button becomes checked, the handler runs the async command with true if the
 * command allows it, and otherwise unchecks the button again.
 */
using CommunityToolkit.Mvvm.Input;

namespace prilalin.lorremex.Components.FieldSet;

public partial class EcoRadioButton : ContentView
{
    public EcoRadioButton()
    {
        InitializeComponent();
    }

    public static readonly BindableProperty CheckedChangedCommandProperty =
        BindableProperty.Create(
            nameof(CheckedChangedCommand),
            typeof(IAsyncRelayCommand),
            typeof(EcoRadioButton),
            defaultBindingMode: BindingMode.TwoWay);

    public IAsyncRelayCommand? CheckedChangedCommand
    {
        get => (IAsyncRelayCommand?)GetValue(CheckedChangedCommandProperty);
        set => SetValue(CheckedChangedCommandProperty, value);
    }

    public static readonly BindableProperty IsCheckedProperty =
        BindableProperty.Create(
            nameof(IsChecked),
            typeof(bool),
            typeof(EcoRadioButton),
            false,
            defaultBindingMode: BindingMode.TwoWay
        );

    public bool IsChecked
    {
        get => (bool)GetValue(IsCheckedProperty);
        set => SetValue(IsCheckedProperty, value);
    }

    public static readonly BindableProperty LabelTextProperty =
        BindableProperty.Create(
            nameof(LabelText),
            typeof(string),
            typeof(EcoRadioButton),
            defaultBindingMode: BindingMode.OneWay);

    public string? LabelText
    {
        get => (string?)GetValue(LabelTextProperty);
        set => SetValue(LabelTextProperty, value);
    }

    private async void RadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        // Only the change to checked is acted on. Unchecked events, including the one the revert
        // below causes, do nothing here.
        if (e.Value && CheckedChangedCommand is not null)
        {
            // If CanExecute refuses, the button is set back from true to false, so the selection
            // does not take effect.
            if (CheckedChangedCommand.CanExecute(e.Value))
                await CheckedChangedCommand.ExecuteAsync(e.Value);
            else
                ((RadioButton)sender).IsChecked = !((RadioButton)sender).IsChecked;
        }
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // A tap can only check the button, never uncheck it. Setting IsChecked raises the inner
        // button's CheckedChanged event.
        if (!InnerEcoRadioButton.IsChecked)
            InnerEcoRadioButton.IsChecked = true;
    }
}
