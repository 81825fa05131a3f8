/*
 * Popup that gives its view model a reference back to itself and binds to it.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Network.User;

public partial class SelectWbPopup : BasePopup
{
    public SelectWbPopup(NewNetworkMemberPageSelectWbViewModel vm)
    {
        vm.Popup = this;
        BindingContext = vm;
        // The XAML loads after the binding context is set, so it already has its view model.
        InitializeComponent();
    }
}
