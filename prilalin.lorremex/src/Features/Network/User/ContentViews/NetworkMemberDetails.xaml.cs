/*
 * Code-behind whose constructor only builds the view declared in the matching XAML.
 */
namespace prilalin.lorremex.Features.Network.User.ContentViews;

public partial class NetworkMemberDetails : ContentView
{
    public NetworkMemberDetails()
    {
        InitializeComponent();
    }
}
