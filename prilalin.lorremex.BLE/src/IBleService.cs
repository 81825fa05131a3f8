/*
 * Defines the BLE operations the app runs against a charger, along with the ParametersSettings
 * values that narrow parameter reads and writes. Most members return Task. In the configuration
 * actions shown, results are broadcast through a message sender rather than returned, and a
 * successful mode write is followed by a call to WriteParametersAsync.
 */
using prilalin.lorremex.BLE.BleActions;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.common.Dtos;
using Plugin.BLE.Abstractions.EventArgs;

namespace prilalin.lorremex.BLE
{
    /// <summary>
    /// The values are implicit: WiFi is 0, Scenario is 1 and MaxRechargePower is 2. Each alias
    /// shares its target's number, so a switch cannot have cases for both, and ToString on such a
    /// value may return either name.
    /// </summary>
    public enum ParametersSettings
    {
        WiFi,
        Scenario,
        MaxRechargePower,
        // Names the Wi-Fi page uses: the connection scenario alone, then the credentials.
        OnlyWifiSsidParams = Scenario,
        OnlyWifiCredentialsParams = WiFi
    }

    public interface IBleService
    {
        Task ReadServerLinkAsync();
        Task ScanAsync(ConnectBleRequest connectBleRequest, CancellationToken token);
        Task ReadFwVersionBasicAsync();
        Task ReadFwVersionAsync();
        Task DisconnectAsync();
        Task ReadParametersAsync(string esp, string stm, ParametersSettings? settings = null);
        Task ReadOcppAsync(); 
        string GetConnectedDeviceSerialNumber();
        /// <summary>
        /// The Set mode actions call this with no settings after a successful mode write, passing
        /// the same DTO; the SD and SS variants first set ComingFromStandalone.
        /// </summary>
        Task WriteParametersAsync(NetworkWallboxDto dto, ParametersSettings? settings = null);
        Task WriteTimestampWithOffsetAsync();
        Task OtaYModemAsync(UpdateOtaDto dto, vellevo.Protocol.OTAPDUResponse maxMtu);
        Task OtaFlashAsync(UpdateOtaDto wbDto);
        Task OtaRetrieveMtuAsync(UpdateOtaDto wbDto);
        Task UnlockWithUserAsync(string userId);
        Task ReadLastChargeSessionStartTimeAsync(string userId);
        Task ReadLastChargeSessionInstDataAsync(ChargeSessionDto chargeSessionDto);
        Task WriteDayAccessTimeSlotsAsync(DayAccessTimeSlotsConfigByDayDto config);
        Task WriteServerLink(string serverLink);
        Task WriteExternallyManagedMode(ExternallyManagedMode externallyManagedMode);
        Task WriteThingsboardToken(string tbToken);
        Task ReadDayAccessTimeSlotsAsync(DayOfWeek day);
        Task ReadEvseStateAsync();
        Task ReadEvseVerboseStateAsync();
        Task ReadWifiStateAsync();
        Task FwCheckAsync(string serialNumber);
        event EventHandler DeviceConnectionLost;
        Task ScanWifiAsync();
        /// <summary>
        /// These take a NetworkWallboxDto; the configuration actions shown fill such a DTO on
        /// reads, and on writes they pass it on to WriteParametersAsync.
        /// </summary>
        Task InnerGetSDModeConfigAsync(NetworkWallboxDto netwb);
        Task InnerGetSModeConfigAsync(NetworkWallboxDto netwb);
        Task InnerGetMModeConfigAsync(NetworkWallboxDto netwb);
        Task InnerGetSSModeConfigAsync(NetworkWallboxDto netwb);
        Task InnerGetSCModeConfigAsync(NetworkWallboxDto netwb);
        Task InnerSetSDModeConfigAsync(NetworkWallboxDto netwb);
        Task InnerSetSSModeConfigAsync(NetworkWallboxDto netwb);
        Task InnerSetSModeConfigAsync(NetworkWallboxDto netwb);
        Task InnerSetMModeConfigAsync(NetworkWallboxDto netwb);
        Task InnerSetSCModeConfigAsync(NetworkWallboxDto netwb);
        Task InnerChangeOperatingModeAsync(NetworkWallboxDto netwb);
        Task InnerWriteAreraAsync(NetworkWallboxDto netwb);
        Task ReadCtBoxInfoAsync();
        /// <summary>
        /// This is a settable flag, so any holder of the interface can change it.
        /// </summary>
        bool IsWaitingForInstallFw { get; set; }
        bool IsBluetoothStateOn();
        bool IsConnectedTo(string serialNumber);
        event EventHandler<BluetoothStateChangedArgs> BluetoothStateChanged;
        Task StopAsync(string userId, bool force, long sessionId);
        Task PlayAsync(string userId, bool force, long sessionId);
        Task WriteThreePhaseAutoSwitchOn(bool enable);
        Task WriteSupplyGridCurrentExtendedRangeSensorOn(bool enable);
        Task WriteDryContactMode(DryContactModes mode);
        Task WriteOcppConfiguration(IWallboxDto wallbox);
        Task SetDoubleThingsboardToken(string primaryToken, string secondaryToken);
        Task ReadNetworkDeviceStateAsync(NetworkDeviceId networkDeviceId);
        Task InnerGetLMSModeConfigAsync(NetworkWallboxDto wbNet);
    }
}
