/*
 * Code-behind for a XAML content view whose constructor only loads its markup.
 */
using prilalin.lorremex.Localizations;

namespace prilalin.lorremex.Features.Network.User.ContentViews;

public partial class NetworkRfidListContentView : ContentView
{
    public NetworkRfidListContentView()
    {
        InitializeComponent();
    }
}
