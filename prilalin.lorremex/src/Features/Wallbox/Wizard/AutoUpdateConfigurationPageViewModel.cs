/*
 * Drives the wizard step where the user chooses whether a wallbox's firmware is updated
 * automatically. OnNavigatedTo takes the page DTO and sets the toggle's default. The Next command
 * then takes one of three paths: pairing, OCPP or edit. Pairing handles a wallbox already in
 * another network, provisions the EVSE, puts the network and wallbox into maintenance, prepares
 * the OTA and pushes the connection page. ConnectionPagePushed then makes Appearing release
 * maintenance when this page shows again. Edit mode assigns firmware and navigates back, and OCPP
 * mode pushes the success page carrying the chosen OTA option.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.Helpers;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox.Wizard;

public partial class AutoUpdateConfigurationPageViewModel : BaseViewModel
{
	private readonly IOTAService _otaService;
	private readonly IDownloadService _downloadService;
	private readonly IMaintenanceService _maintenanceService;
	private readonly INetworkService _networkService;
	private readonly IEvseService _evseService;
	private readonly IOtaConfigurationService _otaConfigurationService;

	[ObservableProperty]
	private bool _autoUpdate;

	[ObservableProperty]
	private bool _isPairing;

	[ObservableProperty]
	private bool _connectionPagePushed;

	[ObservableProperty]
	private AutoupdatePageDto _autoUpdatePageDto;

	public AutoUpdateConfigurationPageViewModel(ISendMessages sender, IConnectionService connectionService,
		IOTAService otaService, IDownloadService downloadService, IMaintenanceService maintenanceService,
		INetworkService networkService, IEvseService evseService, IOtaConfigurationService otaConfigurationService) : base(sender, connectionService)
	{
		_otaService = otaService;
		_downloadService = downloadService;
		_maintenanceService = maintenanceService;
		_networkService = networkService;
		_evseService = evseService;
		_otaConfigurationService = otaConfigurationService;
	}

	public override async Task OnNavigatedTo(object parameters)
	{
		// A parameter of another type throws InvalidCastException. A null parameter makes the next
		// line throw NullReferenceException.
		AutoUpdatePageDto = (AutoupdatePageDto)parameters;
		IsPairing = AutoUpdatePageDto.IsPairing;

		// When pairing, the toggle starts on whatever the wallbox stores. Otherwise it mirrors the
		// current CanBeAutomaticallyUpdate flag, so editing a wallbox whose flag is false shows
		// the switch off.
		AutoUpdate = IsPairing || AutoUpdatePageDto.NetworkWallbox.Wallbox.WallboxAttribute.CanBeAutomaticallyUpdate; //Default value is true if is pairing
	}

	/// <summary>
	/// With concurrent executions disallowed, the generated command cannot start a second run while
	/// one is still awaiting.
	/// </summary>
	[RelayCommand(AllowConcurrentExecutions = false)]
	private async Task NextAsync()
	{
		await InnerNext();
	}

	private async Task InnerNext()
	{
		try
		{
			// Returning here leaves the wallbox attribute unchanged. The finally block still calls
			// SetNotBusy.
			if (IsOffline)
			{
				await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["InternetRequired"], Localizator.Instance["Ok"]);
				return;
			}

			// The choice is written onto the shared wallbox object before branching.
			// ManageEditMode later sends this same object through UpdateRemoteEvseAsync.
			AutoUpdatePageDto.NetworkWallbox.Wallbox.WallboxAttribute.CanBeAutomaticallyUpdate = AutoUpdate;

			var network = AutoUpdatePageDto.NetworkWallbox.Network;
			var wallbox = AutoUpdatePageDto.NetworkWallbox.Wallbox;

			SetBusy();

			if (IsPairing)
			{
				await ManagePairingMode(network, wallbox);
				return;
			}
			else if (AutoUpdatePageDto.IsFromOcppPage)
			{
				await ManageOcppMode();
				return;
			}
			await ManageEditMode();
		}
		catch (Exception exception)
		{
			// Every branch's failures end here, including those rethrown by ManagePairingMode
			// after its own handling. The finally clears busy state on every exit.
			await ManageExceptionAsync(exception, true);
		}
		finally
		{
			SetNotBusy();
		}
	}

	private async Task ManageOcppMode()
	{
		// No service is called in this mode. The choice only reaches the success page: Factory
		// when auto update is on, None otherwise.
		await PushHelper.PushSuccessPage(this, SuccessPageDto.Create(AutoUpdatePageDto.NetworkWallbox.Wallbox,
			AutoUpdatePageDto.NetworkWallbox.Network,
			true,
			AutoUpdate ? OtaToAssign.Factory : OtaToAssign.None));
	}

	private async Task ManageEditMode()
	{
		ResultAssignFwResponse result;
		// With auto update on, the service picks the firmware by serial alone. Otherwise it
		// receives the wallbox's current ESP32 and STM versions and assigns only if one is
		// available.
		if (AutoUpdate)
		{
			result = await _otaService.AutoAssignOtaToWb(AutoUpdatePageDto.NetworkWallbox.Wallbox.SerialNumber);
		}
		else
		{
			result = await _otaService.AssignOtaToWbIfAvailable(AutoUpdatePageDto.NetworkWallbox.Wallbox.SerialNumber,
				AutoUpdatePageDto.NetworkWallbox.Wallbox.WallboxAttribute.ESP32,
				AutoUpdatePageDto.NetworkWallbox.Wallbox.WallboxAttribute.StmVersion);
		}

		// Any result other than Ok throws to InnerNext, so the remote EVSE update and the
		// navigation back are both skipped.
		if (result != ResultAssignFwResponse.Ok)
		{
			throw new Exception($"Firmware assignment failed: {result}");
		}

		await _evseService.UpdateRemoteEvseAsync(AutoUpdatePageDto.NetworkWallbox.Wallbox);

		await NavigateBack();
	}

	private async Task ManagePairingMode(NetworkDto network, IWallboxDto wallbox)
	{
		try
		{
			NetworkDto currentNetwork = null;

			// Starts true. It is cleared when the lookup throws DeviceIsInBucketNetworkException,
			// or after the wallbox is moved out of another network below.
			var mustBeAddedToBucket = true;
			try
			{
				currentNetwork = await _networkService.GetNetworkByEvse(wallbox.SerialNumber, true);
			}
			catch (DeviceIsInBucketNetworkException)
			{
				mustBeAddedToBucket = false;
			}

			if (currentNetwork is not null)
			{
				// The same uid means this serial is already in the target network, so the wizard
				// stops after the alert.
				if (network.Uid == currentNetwork.Uid)
				{
					await DisplayAlert(Localizator.Instance["Warning"], string.Format(Localizator.Instance["WizardWallboxWithSameSerialNumber"], wallbox.SerialNumber), Localizator.Instance["Ok"]);
					return;
				}

				var evseDto = await _evseService.GetEvseBySerialNumberAsync(wallbox.SerialNumber, true);
				// A wallbox in OCPP mode in another network blocks pairing outright, without
				// offering to move it.
				if (evseDto is not null && evseDto.WallboxAttribute.IsOcppMode)
				{
					await DisplayAlert(Localizator.Instance["Warning"], string.Format(Localizator.Instance["WizardWallboxWithSameSerialNumberInOcppOtherNetowrk"],
						wallbox.SerialNumber), Localizator.Instance["Ok"]);
					return;
				}

				// Answering No leaves the wallbox in its current network and stops.
				if (!await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["WizardWallboxWithSameSerialNumberOtherNetowrk"], Localizator.Instance["Yes"], Localizator.Instance["No"]))
				{
					return;
				}

				await _networkService.RemoveWallboxFromNetworkAsync(wallbox.SerialNumber, currentNetwork.Uid);

				mustBeAddedToBucket = false;
			}

			// Provisioning happens before the state switch. GrantedNoChanges only refreshes
			// last-connected locally, GrantedLocalUpdateFw stores the reported STM and ESP32
			// versions, and other states take no extra step.
			var checkResult = await _evseService.ProvisionEvseAsync(wallbox);

			// Tokens are fetched only for wallboxes that are not urban.
			if (!wallbox.IsUrban())
			{
				await SetDeviceTokenToEvseDto(wallbox);
			}

			switch (checkResult)
			{
				case EvseServiceState.GrantedNoChanges:
					await _evseService.LocalUpdateLastConnectedAsync(wallbox.SerialNumber);
					break;
				case EvseServiceState.GrantedLocalUpdateFw:
					await _evseService.UpdateEvseFirmwareVersionAsync(wallbox, wallbox.WallboxAttribute.StmVersion, wallbox.WallboxAttribute.ESP32);
					break;
			}

			if (mustBeAddedToBucket)
			{ 
				await _networkService.AddWallboxToBucket(wallbox.SerialNumber);
			}

			// True means the user declined or a maintenance step failed. The wizard stops without
			// preparing the OTA or pushing the connection page.
			if (await ManageMaintenance(network, wallbox))
			{
				return;
			}

			// The AutoUpdate choice goes into the default OTA lookup. The forced download is
			// skipped for devices whose profile name IsLinux reports as Linux.
			var ota = await _otaService.GetDefaultOtaAsync(AutoUpdatePageDto.NetworkWallbox.Wallbox.SerialNumber, AutoUpdate);
			var deviceName = DeviceProfileHelper.GetNameBySerialNumber(wallbox.SerialNumber);

			if (!await _otaConfigurationService.IsLinux(deviceName))
			{
				await _downloadService.ForceDownloadOta(ota, DownloadTrigger.Pairing);
			}

			await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["BleAlertOfflineMode"], Localizator.Instance["Ok"]);

			await PushHelper.PushConnectionPage(this, ConnectionPageDto.Create(AutoUpdatePageDto.NetworkWallbox, AutoUpdatePageDto.DeviceProfileDto,
				ota.Stm.Version, ota.Esp.Version));

			// This is set only after the push succeeds, so Appearing releases maintenance only
			// when returning from the connection page.
			ConnectionPagePushed = true;
		}
		catch (Exception e)
		{
			// The exception is handled here with false, then the network's maintenance is deleted
			// even if none was inserted. The rethrow makes InnerNext handle it again with true.
			await ManageExceptionAsync(e, false);

			await _maintenanceService.DeleteMaintenanceAsync(network.Uid);

			throw;
		}
	}

	private async Task<bool> ManageMaintenance(NetworkDto network, IWallboxDto wallbox)
	{
		// An unavailable EVSE counts as being in maintenance. The second call also returns the uid
		// of any network in maintenance that contains the wallbox.
		var isWallboxInMaintenance = await CheckIfWallboxIsInMaintenanceAsync(wallbox.SerialNumber);
		var (isOtherNetworkInMaintenance, otherNetworkInMaintenanceUid) = await CheckIfWallboxInANetworkInMaintenance(wallbox.SerialNumber);

		if (isWallboxInMaintenance || isOtherNetworkInMaintenance)
		{
			// One prompt covers both cases, and No returns true so pairing stops.
			if (!await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["StealMaintenance"],
				Localizator.Instance["Yes"], Localizator.Instance["No"]))
			{
				return true;
			}
		}

		// The other network's remote maintenance is deleted only when both checks are true. If
		// only one holds, the flow continues without deleting.
		if (isOtherNetworkInMaintenance && isWallboxInMaintenance)
		{
			await _maintenanceService.DeleteRemoteMaintenanceNetworkAsync(otherNetworkInMaintenanceUid);
		}

		// The network goes first, then the wallbox. If the wallbox step fails, the network
		// maintenance just inserted is deleted before returning true.
		if (!await PutNetworkInMaintenance(network))
		{
			return true;
		}

		if (!await PutWallboxInMaintenance(network, wallbox))
		{
			await _maintenanceService.DeleteMaintenanceAsync(network.Uid);
			return true;
		}

		return false;
	}

	private Task<(bool, string)> CheckIfWallboxInANetworkInMaintenance(string wallboxSerialNumber)
	{
		return _maintenanceService.IsRemoteWallboxInsideANetworkInMaintenance(wallboxSerialNumber);
	}

	private async Task<bool> CheckIfWallboxIsInMaintenanceAsync(string serialNumber)
	{
		return !await _maintenanceService.IsRemoteEvseAvailable(serialNumber);
	}

	protected override async Task Appearing()
	{
		if (!ConnectionPagePushed)
		{
			return;
		}

		await RemoveFromMaintenance();
	}

	private async Task<bool> PutWallboxInMaintenance(NetworkDto network, IWallboxDto wallbox)
	{
		// This repeats the availability check after the prompt. A still-unavailable EVSE shows an
		// alert and returns false without inserting.
		if (!await _maintenanceService.IsRemoteEvseAvailable(wallbox.SerialNumber))
		{
			await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["WallboxInMaintenance"],
				Localizator.Instance["Ok"]);
			return false;
		}

		try
		{
			await _maintenanceService.InsertEvseInMaintenanceAsync(network, wallbox);
			return true;
		}
		catch (MaintenanceException exception)
		{
			// The MaintenanceException message is used as a localization key. Any other exception
			// falls through to the generic Api_Error_27 text.
			await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance[exception.Message],
				Localizator.Instance["Ok"]);
		}
		catch
		{
			await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["Api_Error_27"],
				Localizator.Instance["Ok"]);
		}

		return false;
	}

	private async Task<bool> PutNetworkInMaintenance(NetworkDto networkDto)
	{
		if (!await _maintenanceService.IsRemoteMaintenanceAvailable(networkDto.Uid))
		{
			await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["Api_Error_27"],
				Localizator.Instance["Ok"]);
			return false;
		}

		var maintenanceDto = MaintenanceDto.Insert(networkDto);

		try
		{
			await _maintenanceService.InsertMaintenanceAsync(maintenanceDto);
			return true;
		}
		catch (MaintenanceException exception)
		{
			await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance[exception.Message],
				Localizator.Instance["Ok"]);
		}
		catch
		{
			await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["Api_Error_27"],
				Localizator.Instance["Ok"]);
		}

		return false;
	}

	private async Task RemoveFromMaintenance()
	{
		var network = AutoUpdatePageDto.NetworkWallbox.Network;

		// The local maintenance record is junked even when offline. The remote deletion below runs
		// only when online.
		await _maintenanceService.JunkLocalMaintenanceAsync(network);

		if (IsOffline)
		{
			return;
		}

		try
		{
			SetBusy();
			await _maintenanceService.DeleteMaintenanceAsync(network.Uid);
		}
		finally
		{
			SetNotBusy();
		}
	}

	private async Task SetDeviceTokenToEvseDto(IWallboxDto wallbox)
	{
		// Existing non-empty tokens are kept as they are. Tokens are fetched only when the
		// collection is null or empty.
		if (wallbox.ThingsBoardTokens != null && wallbox.ThingsBoardTokens.Any())
		{
			return;
		}

		var tokens = await _evseService.GetEvseTokens(wallbox.SerialNumber);

		wallbox.SetThingsboardTokens(tokens);
	}
}
