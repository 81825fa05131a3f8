/*
 * Shows a country picker popup, giving its view model a reference back to the popup and making it
 * the binding context.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Auth;

public partial class CountryPickerPopup : BasePopup
{
    public CountryPickerPopup(CountryPickerViewModel vm)
    {
        vm.Popup = this;
        BindingContext = vm;

        InitializeComponent();
    }
}
