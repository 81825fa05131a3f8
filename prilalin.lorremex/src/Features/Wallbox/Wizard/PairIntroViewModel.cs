/*
 * Runs the step before QR scanning in the pairing wizard. On arrival it stores the network and
 * wallbox list from the page data. If the network has a remote maintenance record under another
 * user's email, it shows a warning and leaves the page. The Next command makes sure the camera
 * permission is granted and then pushes the scan page with the same network and wallboxes. Coming
 * back from a later page replaces only the stored network.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.Dto;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.services.Helpers;
using Microsoft.Maui.ApplicationModel;
using System.Collections.Generic;

namespace prilalin.lorremex.Features.Wallbox.Wizard;

public partial class PairIntroViewModel : BaseViewModel
{    private NetworkDto Network { get; set; }

    /// <summary>
    /// Kept from OnNavigatedTo and handed unchanged to the scan page.
    /// </summary>
    [ObservableProperty]
    private IList<IWallboxDto> _wallboxes;

    private readonly IMaintenanceService _maintenanceService;
    private readonly ISecureStorageHelper _secureStorageHelper;

    public PairIntroViewModel(ISendMessages sender, IConnectionService connectionService, IMaintenanceService maintenanceService, ISecureStorageHelper secureStorageHelper) : base(sender, connectionService, null)
    {
        _maintenanceService = maintenanceService;
        _secureStorageHelper = secureStorageHelper;
    }

    /// <summary>
    /// With concurrent runs disallowed, the command cannot run again while a push is still pending,
    /// so repeated taps push one scan page.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Next()
    {
        await InnerNext();
    }

    public override async Task OnNavigatedTo(object parameters)
    {
        PairIntroDto pairModel = (PairIntroDto)parameters;

        Network = pairModel.Network;
        Wallboxes = pairModel.Wallboxes;

        string userEmail = await _secureStorageHelper.GetCurrentUserEmailAsync();

        // A null record means no maintenance entry, so the page stays. A record counts as foreign
        // when its email differs by ordinal comparison, including case.
        NetworkMaintenanceDto networkMaintenanceDto = await _maintenanceService.GetRemoteAsync(Network.Uid);
        if (networkMaintenanceDto != null &&
            networkMaintenanceDto.UserEmail != userEmail)
        {
            await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["Api_Error_27"], Localizator.Instance["Ok"]);
            await Pop(false);
        }
    }

    public override Task OnNavigatedBack(object parameters)
    {
        // Back-navigation data must be a NetworkDto. Wallboxes keep the value set on arrival.
        Network = (NetworkDto)parameters;

        return base.OnNavigatedBack(parameters);
    }

    public override async Task NavigateBack()
    {
        await Pop(true);
    }

    private async Task InnerNext()
    {
        try
        {
            // Checking first avoids a prompt when access is already granted. A denied request
            // shows a warning and stays on this page.
            if (await Permissions.CheckStatusAsync<Permissions.Camera>() != PermissionStatus.Granted)
            {
                PermissionStatus permissionStatus = await Permissions.RequestAsync<Permissions.Camera>();
                if (permissionStatus != PermissionStatus.Granted)
                {
                    await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["CameraPermission"], Localizator.Instance["Ok"]);
                    return;
                }
            }

            await PushHelper.PushPairScan(this, PairScanDto.Create(Network, Wallboxes));
        }
        catch (Exception ex)
        {
            // Failures from the permission calls or the push go to the shared exception handling,
            // not to the caller.
            ManageExceptionAsync(ex, true, true);
        }
    }
}
