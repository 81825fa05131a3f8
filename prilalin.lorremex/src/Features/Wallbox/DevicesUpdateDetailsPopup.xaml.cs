/*
 * Builds the popup, linking its view model back to it and setting it as binding context before the
 * XAML loads.
 */
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Wallbox;

public partial class DevicesUpdateDetailsPopup
{
    public DevicesUpdateDetailsPopup(DevicesUpdateDetailsViewModel vm)
    {
        vm.Popup = this;
        BindingContext = vm;

        InitializeComponent();
    }
}
