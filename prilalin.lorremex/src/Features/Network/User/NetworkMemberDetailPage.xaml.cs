/*
 * Page that receives its view model through the constructor and binds its XAML layout to it.
 */
using prilalin.lorremex.Components;
using System.Diagnostics.CodeAnalysis;

namespace prilalin.lorremex.Features.Network.User;

public partial class NetworkMemberDetailPage : BasePage
{
    public NetworkMemberDetailPage(NetworkMemberDetailPageViewModel vm)
    {
        // Set before InitializeComponent so XAML bindings resolve against the view model when they
        // are created.
        this.BindingContext = vm;
        InitializeComponent();
    }
}
