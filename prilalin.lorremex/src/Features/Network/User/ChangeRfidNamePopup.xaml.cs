/*
 * Binds the rename view model to this popup and hands it the popup so it can close it.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Network.User;

public partial class ChangeRfidNamePopup : BasePopup
{
    public ChangeRfidNamePopup(ChangeRfidNameViewModel vm)
    {
        vm.Popup = this;
        BindingContext = vm;
        InitializeComponent();
    }
}
