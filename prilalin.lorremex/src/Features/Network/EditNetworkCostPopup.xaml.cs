/*
 * Builds a popup whose view model gets a back-reference to the popup and becomes its binding
 * context before the XAML tree is built, so bindings resolve against it from the start.
 */
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.Components;
using prilalin.lorremex.services.CustomEventArgs;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls.Shapes;
using Polly;
using prilalin.lorremex.Localizations;
using CommunityToolkit.Mvvm.Messaging;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Network;

public partial class EditNetworkCostPopup : BasePopup
{
    public EditNetworkCostPopup(EditNetworkCostPopupViewModel vm)
    {
        vm.Popup = this;
        BindingContext = vm;
        InitializeComponent();
    }
}
