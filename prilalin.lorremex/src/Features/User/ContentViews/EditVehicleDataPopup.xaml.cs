/*
 * Binds the popup to its view model, which gets a reference back to it.
 */
namespace prilalin.lorremex.Features.User.ContentViews;

public partial class EditVehicleDataPopup
{
    public EditVehicleDataPopup(EditVehicleDataViewModel vm)
    {
        vm.Popup = this;
        BindingContext = vm;
        InitializeComponent();
    }
}
