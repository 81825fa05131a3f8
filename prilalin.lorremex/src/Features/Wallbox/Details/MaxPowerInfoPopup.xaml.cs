/*
 * Shows an informational popup that closes itself when its Ok command runs, because the
 * constructor hands the view model a reference back to the popup.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Wallbox.Details;

public partial class MaxPowerInfoPopup : BasePopup
{
    public MaxPowerInfoPopup(MaxPowerInfoPopupViewModel vm)
    {
        // The Ok command closes the popup through this reference, so it must be set before the
        // command can run.
        vm.Popup = this;
        BindingContext = vm;
        InitializeComponent();
    }
}

public partial class MaxPowerInfoPopupViewModel : BasePopupViewModel
{
    public MaxPowerInfoPopupViewModel() : base(null)
    {
    }

    /// <summary>
    /// With concurrent runs disabled, repeated taps during closing start no second close.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Ok() => await InnerOkAsync();

    public override Task OnNavigatedTo(object parameters)
    {
        return base.OnNavigatedTo(parameters);
    }

    private async Task InnerOkAsync()
    {
        await Popup.CloseAsync();
    }
}
