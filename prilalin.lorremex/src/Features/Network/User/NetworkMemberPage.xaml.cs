/*
 * Builds the page's XAML controls, then binds them to the view model passed to its constructor.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Network.User;

public partial class NetworkMemberPage : BasePage
{
    public NetworkMemberPage(NetworkMemberViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
