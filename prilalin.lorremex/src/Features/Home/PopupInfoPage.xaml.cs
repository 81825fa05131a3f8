/*
 * Popup view that hands itself to its view model, which uses that reference to close it.
 */
using prilalin.lorremex.Components;
using Microsoft.Maui.ApplicationModel;

namespace prilalin.lorremex.Features.Home;

public partial class PopupInfoPage : BasePopup
{
    public PopupInfoPage(PopupInfoViewModel vm)
    {
        vm.Popup = this;

        BindingContext = vm;

        InitializeComponent();
    }
}
