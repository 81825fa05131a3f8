/*
 * Links popup and view model both ways, setting the binding context before the markup loads.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Wallbox.Configuration.SuperAdmin;

public partial class SetServerLinkPopup
{
    public SetServerLinkPopup(SetServerLinkPopupViewModel vm)
    {
        vm.Popup = this;
        BindingContext = vm;
        InitializeComponent();
    }
}
