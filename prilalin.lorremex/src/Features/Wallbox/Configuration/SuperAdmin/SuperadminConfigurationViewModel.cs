/*
 * Backs the super-admin configuration page. On navigation it connects to the wallbox over BLE,
 * reads the wallbox's server link and shows it. The set-link popup and a return with a ServerLink
 * result both read the link again. BLE connection-lost and Bluetooth-state events clear
 * BleConnectionEnabled. These handlers are attached in the constructor, re-attached on Appearing
 * and detached on Disappearing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using prilalin.lorremex.BLE;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.repositories;
using System.Diagnostics.CodeAnalysis;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions.EventArgs;
using prilalin.lorremex.common;

namespace prilalin.lorremex.Features.Wallbox.Configuration.SuperAdmin;

public partial class SuperadminConfigurationViewModel : BaseViewModel
{
    /// <summary>
    /// Holds the link read from the wallbox, or the localized NA text when the read fails.
    /// </summary>
    [ObservableProperty]
    private string _tbServerLink;
    [ObservableProperty]
    private IWallboxDto _wallboxDto;    
    /// <summary>
    /// Starts true and is set to false by the connection-lost and Bluetooth-off handlers. Only a
    /// successful connection in ConnectToWb sets it back to true.
    /// </summary>
    [ObservableProperty]
    private bool _bleConnectionEnabled = true;

    private readonly IWallboxRepository _wallboxRepository;
    private readonly IBleService _bleService;
    private readonly IBleServiceWrapper _bleServiceWrapper;

    public SuperadminConfigurationViewModel(
        ISendMessages sender,
        IConnectionService connectionService,
        IWallboxRepository wallboxRepository,
        IBleService bleService,
        IBleServiceWrapper bleServiceWrapper)
        : base(sender, connectionService)
    {
        _wallboxRepository = wallboxRepository;
        _bleService = bleService;
        _bleServiceWrapper = bleServiceWrapper;

        // Subscribed at construction, so these events can update the page before its first
        // Appearing.
        _bleService.DeviceConnectionLost += BleService_DeviceConnectionLost;
        _bleService.BluetoothStateChanged += BleService_BluetoothStateChanged;
    }

    public override async Task OnNavigatedTo(object data)
    {
        // The cast sits outside the try, so navigation data that is not a ConfigurationPageDto
        // throws InvalidCastException to the caller instead of reaching ManageExceptionAsync.
        var navigationData = (ConfigurationPageDto)data;

        try
        {
            SetBusy();

            WallboxDto = navigationData.WallboxDto;

            // The connection is made first, since the server link is read through the same BLE
            // wrapper.
            await ConnectToWb(WallboxDto.SerialNumber);

            // A non-timeout exception from the read lands in the catch below; GetWbServerLink
            // handles timeouts itself.
            TbServerLink = await GetWbServerLink();
        }
        catch (Exception ex)
        {       
            await ManageExceptionAsync(ex);
        }
        finally
        {
            SetNotBusy();
        }     
    }  

    public override async Task OnNavigatedBack(object data)
    {
        try
        {
            SetBusy();
            if (data is SuperAdminParametersUpdated superAdminParametersUpdated)
            {
                // Only a ServerLink result triggers a new read; other values and data types just
                // toggle the busy state.
                if (superAdminParametersUpdated == SuperAdminParametersUpdated.ServerLink)
                {
                    TbServerLink = await GetWbServerLink();
                }

            }
        }
        catch (Exception ex)
        {
            await ManageExceptionAsync(ex);
        }
        finally
        {
            SetNotBusy();
        }
    }

    protected override Task Appearing()
    {
        // Removing before adding keeps a single handler attached, even though the constructor
        // already subscribed and Appearing can run more than once.
        _bleService.DeviceConnectionLost -= BleService_DeviceConnectionLost;
        _bleService.DeviceConnectionLost += BleService_DeviceConnectionLost;
        _bleService.BluetoothStateChanged -= BleService_BluetoothStateChanged;
        _bleService.BluetoothStateChanged += BleService_BluetoothStateChanged;
        return base.Appearing();
    }

    protected override Task Disappearing()
    {
        _bleService.DeviceConnectionLost -= BleService_DeviceConnectionLost;
        _bleService.BluetoothStateChanged -= BleService_BluetoothStateChanged;
        return base.Disappearing();
    }

    private async Task ConnectToWb(string serialNumber)
    {
        var isWallboxConnected = false;

        // NotFound and unknown states fall through without an error dialog; only a Bluetooth
        // error is routed to ManageExceptionAsync before the warning.
        var result = await ConnectToDevice(_bleServiceWrapper, await CreateConnectionRequest(_wallboxRepository, serialNumber));

        switch (result.State)
        {
            case ChargerServiceState.Success:
                isWallboxConnected = true;
                break;
            case ChargerServiceState.Error:
                await ManageExceptionAsync(new Exception(result.ErrorMessage));
                break;
            case ChargerServiceState.NotFound:
            default:
                break;
        }

        // When the connection fails, the user is warned and sent back, and the busy state is
        // cleared here.
        if (!isWallboxConnected)
        {
            await DisplayAlert(Localizator.Instance[nameof(AppResources.Warning)],
                               Localizator.Instance[nameof(AppResources.OnlineToUpdate)],
                               Localizator.Instance[nameof(AppResources.Ok)]);
            await NavigateBack();
            SetNotBusy();

            return;
        }
        else
        {
            BleConnectionEnabled = true;
        }
    }

    /// <summary>
    /// Concurrent executions are disallowed, so taps on the command are ignored while the popup
    /// flow is still running.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenSetServerLinkPopup()
    {
        await InnerOpenSetServerLinkPopup();
    }

    private async Task InnerOpenSetServerLinkPopup()
    {
        AbortConnection();
        await PushHelper.ShowSetServerLinkPopup(this, SetServerLinkPopupDto.Create(WallboxDto.SerialNumber));
        // The link is read again from the wallbox after the popup call returns, rather than taken
        // from the popup input.
        TbServerLink = await GetWbServerLink();
    }

    /// <summary>
    /// The server link as the wallbox holds it; when the wallbox does not answer, the "NA" text
    /// is shown instead of a stale link.
    /// </summary>
    private async Task<string> GetWbServerLink()
    {
        try
        {
            // Reads use the default timeout, and the source is disposed when the try block ends.
            using var cts = new CancellationTokenSource(BleServiceWrapperConsts.DefaultCancellationTokenTimeout);
            var result = await _bleServiceWrapper.ReadServerLinkAsync(cts);
            // Only the ServerLinkRead state yields the link; any other state is logged with its
            // error message, and the method falls back to NA.
            if (result.State == ChargerServiceState.ServerLinkRead)
            {
                return result.Result;
            }

            _logger.LogError("{@Method} {@State} {@Message}", nameof(IBleServiceWrapper.ReadServerLinkAsync), result.State, result.ErrorMessage);
        }
        catch (TimeoutException e)
        {
            _logger.LogError("{@Exception}", e);
        }

        return Localizator.Instance["NA"];
    }

    private void BleService_DeviceConnectionLost(object sender, EventArgs e)
	{
		BleConnectionEnabled = false;
	}
	private async void BleService_BluetoothStateChanged(object sender, BluetoothStateChangedArgs e)
	{
		// Every state other than On, including an unknown state, marks the BLE connection as
		// unavailable.
		if (e.NewState != Plugin.BLE.Abstractions.Contracts.BluetoothState.On)
		{
			BleConnectionEnabled = false;
		}
	}

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Back()
    {
        await NavigateBack();
    }
}
