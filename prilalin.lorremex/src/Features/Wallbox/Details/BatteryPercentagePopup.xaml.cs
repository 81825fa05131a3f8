/*
 * Hands its view model a reference to this popup, then binds to it before loading the XAML.
 */
namespace prilalin.lorremex.Features.Wallbox.Details;

public partial class BatteryPercentagePopup
{
    public BatteryPercentagePopup(BatteryPercentagePopupViewModel vm)
    {
        vm.Popup = this;
        BindingContext = vm;
        InitializeComponent();
    }
}
