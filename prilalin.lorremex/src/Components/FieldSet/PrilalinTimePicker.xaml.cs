using CommunityToolkit.Maui.Behaviors;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Handlers;
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Path = Microsoft.Maui.Controls.Shapes.Path;

namespace prilalin.lorremex.Components.FieldSet;

public partial class PrilalinTimePicker
{
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title),
        typeof(string),
        typeof(PrilalinTimePicker),
        defaultBindingMode: BindingMode.TwoWay);

    public static readonly BindableProperty ValueProperty =
        BindableProperty.Create(nameof(Value),
        typeof(TimeSpan?),
        typeof(PrilalinTimePicker),
        defaultBindingMode: BindingMode.TwoWay);


    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public TimeSpan? Value
    {
        get => (TimeSpan?)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public PrilalinTimePicker()
	{
		InitializeComponent();
	}

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // The XAML TimePicker is hidden; its native dialog is opened through the handler, and
        // nothing opens before one is attached.
#if ANDROID
        if (Timepicker.Handler is ITimePickerHandler handler)
        {
            handler.PlatformView.PerformClick();
        }
#endif

        TimeSpan? displayTime = Timepicker.Time;
        // An unset value takes the picker's current time so the field shows it; an earlier choice
        // stays.
        if (!Value.HasValue)
        {
            Value = displayTime;
        }
    }
}
