/*
 * A MAUI content view holding two bindable properties, a selection flag and a Sockets value, which
 * callers can set directly or through data binding.
 */
using Microsoft.Maui.Controls.Shapes;

using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Localizations;


namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews.DashboardInnerContentViews;

public partial class SocketSelectorButton : ContentView
{
    /// <summary>
    /// No default value is passed, so IsSelected starts false.
    /// </summary>
    public static readonly BindableProperty IsSelectedProperty =
        BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(SocketSelectorButton));

    /// <summary>
    /// With no default given, Socket starts as the default for its type.
    /// </summary>
    public static readonly BindableProperty SocketProperty =
        BindableProperty.Create(nameof(Socket), typeof(Sockets), typeof(SocketSelectorButton));
    public bool IsSelected
    {
        get => (bool) GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    public Sockets Socket
    {
        get => (Sockets) GetValue(SocketProperty);
        set => SetValue(SocketProperty, value);
    }

    public SocketSelectorButton()
	{
		// Loads the paired XAML markup, so the view's elements exist only after this call.
		InitializeComponent();
	}
}
