/*
 * Defines what a wallbox configuration screen binds to: the wallbox, network, user and BLE
 * connection data, boolean flags that gate which settings are editable, async methods that load or
 * reload that data, and relay commands that open the settings pages.
 */
using CommunityToolkit.Mvvm.Input;

using prilalin.lorremex.common.Dtos;

using System.Threading.Tasks;

namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews.ConfigurationViewModels;

public interface IConfigurationViewModel
{
	BleConnectionInfoDto BleConnectionInfoDto { get; set; }

	UserDto User { get; set; }

	bool IsAdmin { get; set; }

	bool IsCharging { get; set; }

	bool CanConfigureParameters { get; set; }

	bool CanEditSccLimit { get; set; }

	bool CanEditBlockWb { get; set; }

	/// <summary>
	/// Has no setter here, so code holding only this interface cannot change it, unlike the other
	/// flags.
	/// </summary>
	bool IsOcppMode { get; }

	bool IsSteadyPower { get; set; }

	bool IsExternalMaster { get; set; }

	bool IsWallboxSlave { get; set; }

	bool CanConfigureMs { get; set; }

	bool CanEditWiFi { get; set; }

	bool CanEditOcpp { get; set; }

	bool CanEditSuperAdmin { get; set; }

	bool CanEditAutoUpdate { get; set; }

	bool CanDeleteWb { get; set; }

	bool CanEditAdvancedConfiguration { get; set; }

	IWallboxDto WallboxDto { get; set; }

	NetworkDto NetworkDto { get; set; }

	string SccLimitInWattMonophase { get; set; }

	string SccLimitInWattThreephase { get; set; }

	/// <summary>
	/// isCharging defaults to null, so callers may omit it and leave the charging state to the
	/// implementation.
	/// </summary>
	Task LoadConfigurationAsync(bool? isCharging = null);

	Task ReloadNetworkAsync(string networkUid);

	Task ReloadWallboxAsync(string serialNumber);

	Task OnConnectivityChangeAsync();

	IAsyncRelayCommand OpenWallboxConfigCommand { get; }

	IAsyncRelayCommand OpenBlockPageCommand { get; }

	IAsyncRelayCommand OpenWifiPageCommand { get; }

	IAsyncRelayCommand OpenAutoupdatePageCommand { get; }

	IAsyncRelayCommand OpenOcppConfigPageCommand { get; }

	IAsyncRelayCommand OpenWallboxDetailsPageCommand { get; }

	IAsyncRelayCommand OpenConfigurationPageCommand { get; }

	IAsyncRelayCommand OpenSuperadminConfigurationPageCommand { get; }

	IAsyncRelayCommand DeleteWallboxCommand { get; }

	/// <summary>
	/// The default body returns a completed task, so implementers that skip it get a no-op.
	/// </summary>
	Task OnDeviceConnectionLostAsync() => Task.CompletedTask;
}
