/*
 * Builds the recharge-power popup and links it to its view model, giving the view model a
 * reference back to the popup before binding and loading markup.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Wallbox.Details;

public partial class MaxRechargePowerPopup : BasePopup
{
    public MaxRechargePowerPopup(MaxRechargePowerPopupViewModel vm)
    {
        vm.Popup = this;
        BindingContext = vm;
        InitializeComponent();
    }
}
