/*
 * A MAUI content view whose constructor only builds its XAML-defined layout.
 */
using Microsoft.Maui.Controls;

namespace prilalin.lorremex.Features.Network.User.ContentViews;

public partial class NetworkMemberWallboxes : ContentView
{
    public NetworkMemberWallboxes()
    {
        InitializeComponent();
    }
}
