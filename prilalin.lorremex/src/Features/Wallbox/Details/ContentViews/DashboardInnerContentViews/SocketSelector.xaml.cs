/*
 * Holds a two-way bindable socket choice that two touch-gesture handlers switch between Socket1
 * and Socket2. Each handler skips the write when its socket is already selected.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews.DashboardInnerContentViews;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SocketSelector : ContentView
{
    /// <summary>
    /// The binding mode defaults to TwoWay, so a selection made by a tap here flows back to the
    /// bound source even when the binding declares no mode.
    /// </summary>
    public static readonly BindableProperty SocketSelectedProperty =
        BindableProperty.Create(nameof(SocketSelected), typeof(Sockets), typeof(SocketSelector),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: null);


    public Sockets SocketSelected
    {
        get => (Sockets)GetValue(SocketSelectedProperty);
        set => SetValue(SocketSelectedProperty, value);
    }

    
    public SocketSelector()
    {
        InitializeComponent();
    }

    private void TouchBehavior_Secondary_TouchGestureCompleted(object sender,
        CommunityToolkit.Maui.Core.TouchGestureCompletedEventArgs e)
    {
        if (SocketSelected != Sockets.Socket2)
            SocketSelected = Sockets.Socket2;
    }

    private void TouchBehavior_Primary_TouchGestureCompleted(object sender,
        CommunityToolkit.Maui.Core.TouchGestureCompletedEventArgs e)
    {
        if (SocketSelected != Sockets.Socket1)
            SocketSelected = Sockets.Socket1;
    }
}
