// Stand-in for CommunityToolkit.Maui's TouchBehavior (not served here): no touch screen reports presses here,
// so a host calls Tap() for a tap on the attached view; it runs Command and raises TouchGestureCompleted.
// The pressed-state settings are kept but not animated.
using System.Windows.Input;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Behaviors;

public class TouchBehavior : BaseBehavior<VisualElement>
{
    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TouchBehavior));

    public static readonly BindableProperty PressedOpacityProperty =
        BindableProperty.Create(nameof(PressedOpacity), typeof(double), typeof(TouchBehavior), 1.0);

    public static readonly BindableProperty PressedScaleProperty =
        BindableProperty.Create(nameof(PressedScale), typeof(double), typeof(TouchBehavior), 1.0);

    public static readonly BindableProperty DefaultAnimationDurationProperty =
        BindableProperty.Create(nameof(DefaultAnimationDuration), typeof(int), typeof(TouchBehavior), 0);

    public static readonly BindableProperty DefaultAnimationEasingProperty =
        BindableProperty.Create(nameof(DefaultAnimationEasing), typeof(Easing), typeof(TouchBehavior));

    public event EventHandler<TouchGestureCompletedEventArgs> TouchGestureCompleted;

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public double PressedOpacity
    {
        get => (double)GetValue(PressedOpacityProperty);
        set => SetValue(PressedOpacityProperty, value);
    }

    public double PressedScale
    {
        get => (double)GetValue(PressedScaleProperty);
        set => SetValue(PressedScaleProperty, value);
    }

    public int DefaultAnimationDuration
    {
        get => (int)GetValue(DefaultAnimationDurationProperty);
        set => SetValue(DefaultAnimationDurationProperty, value);
    }

    public Easing DefaultAnimationEasing
    {
        get => (Easing)GetValue(DefaultAnimationEasingProperty);
        set => SetValue(DefaultAnimationEasingProperty, value);
    }

    /// <summary>A completed tap on the attached view. Does nothing while the view is disabled or detached.</summary>
    public void Tap()
    {
        if (View is null || !View.IsEnabled)
        {
            return;
        }

        if (Command?.CanExecute(null) == true)
        {
            Command.Execute(null);
        }
        TouchGestureCompleted?.Invoke(View, new TouchGestureCompletedEventArgs());
    }
}
