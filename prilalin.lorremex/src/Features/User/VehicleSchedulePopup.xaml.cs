/*
 * Popup that wires a supplied view model to itself.
 */
using prilalin.lorremex.Components;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Features.User;

public partial class VehicleSchedulePopup : BasePopup
{
    public VehicleSchedulePopup(VehicleSchedulePopupViewModel vm)
    {
        // Links the view model to this popup and binds it before the XAML loads.
        vm.Popup = this;
        BindingContext = vm;
        InitializeComponent();
    }
}
