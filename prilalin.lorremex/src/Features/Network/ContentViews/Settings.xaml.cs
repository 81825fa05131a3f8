/*
 * Code-behind for a MAUI view that only loads its XAML layout.
 */
using Microsoft.Maui.Controls;

namespace prilalin.lorremex.Features.Network.ContentViews;

public partial class Settings : ContentView
{
    public Settings()
    {
        // Without this call, the XAML-declared controls are never created.
        InitializeComponent();
    }
}
