/*
 * Declares the asynchronous command set for a Bluetooth LE connection to a wallbox: connecting and
 * disconnecting, unlocking, reading and writing configuration, server links and tokens, querying
 * charger, network, OCPP and Wi-Fi state, and starting or stopping charging. Every operation
 * except the two boolean checks returns a task wrapping a BleServiceResult, generic when a value
 * comes back. Most operations take a CancellationTokenSource, whereas ConnectAsync takes a plain
 * CancellationToken.
 */
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.BLE.ConnectionWrapper
{
    public interface IBleServiceWrapper
    {
        /// <summary>
        /// Because this takes a plain token, the implementation can only observe cancellation and
        /// cannot trigger it; on success the result carries a string.
        /// </summary>
        Task<BleServiceResult<string>> ConnectAsync(ConnectBleRequest connectionRequest, CancellationToken cancellationToken);

        /// <summary>
        /// Returns the non-generic BleServiceResult, so no typed payload comes back, unlike the
        /// generic results; several write operations below use the same shape.
        /// </summary>
        Task<BleServiceResult> DisconnectAsync(CancellationTokenSource cancellation);

        Task<BleServiceResult<string>> UnlockWithUserAsync(string userId, CancellationTokenSource cancellation);

        Task<BleServiceResult<string>> WriteTimestampWithOffsetAsync(CancellationTokenSource cancellation);

        Task<BleServiceResult<IWallboxDto>> ReadFwVersionAsync(CancellationTokenSource cancellation);

        Task<BleServiceResult<string>> ReadServerLinkAsync(CancellationTokenSource cancellation);

        Task<BleServiceResult<NetworkWallboxDto>> ReadConfigurationAsync(string esp, string stm, CancellationTokenSource cancellation);

        Task<BleServiceResult<string>> WriteConfigurationAsync(NetworkWallboxDto networkWallbox, CancellationTokenSource cancellation);

        Task<BleServiceResult<string>> WriteParametersWithSettingsAsync(NetworkWallboxDto networkWallbox, ParametersSettings settings, CancellationTokenSource cancellation);

        Task<BleServiceResult<string>> WriteChangeOperatingModeAsync(NetworkWallboxDto networkWallbox, CancellationTokenSource cancellation);

        Task<BleServiceResult<ChargeSessionDto>> GetLastChargeSessionAsync(string userId, CancellationTokenSource cancellation);

        Task<BleServiceResult<string>> WriteDayAccessTimeSlotsAsync(IWallboxDto wallboxDto, CancellationTokenSource cancellation);

        Task<BleServiceResult<EvseStateDto>> GetEvseStateAsync(CancellationTokenSource cancellation);

        Task<BleServiceResult<NetworkDeviceStateDto>> GetNetworkDeviceStateAsync(NetworkDeviceId networkDeviceId, CancellationTokenSource cancellation);

        Task<BleServiceResult<EvseStateVerboseDto>> GetEvseStateVerboseAsync(CancellationTokenSource cancellation);

        Task<BleServiceResult<OcppStateDto>> GetOcppStateAsync(CancellationTokenSource cancellation);

        Task<BleServiceResult<WifiStateDto>> GetWifiStateAsync(CancellationTokenSource cancellation);

        /// <summary>
        /// The scan returns a list of Wi-Fi results, not a single state DTO like GetWifiStateAsync
        /// above.
        /// </summary>
        Task<BleServiceResult<List<WifiResultDto>>> ScanWifiAsync(CancellationTokenSource cancellation);

        Task<BleServiceResult<CtInfoBoxDto>> ReadCtBoxInfoAsync(CancellationTokenSource cancellation);

        Task<BleServiceResult<string>> WriteServerLink(string serverLink, CancellationTokenSource cancellation);

        Task<BleServiceResult> WriteExternallyManagedMode(ExternallyManagedMode externallyManagedMode, CancellationTokenSource cancellation);

        Task<BleServiceResult<string>> WriteTbToken(string token, CancellationTokenSource cancellation);

        /// <summary>
        /// Stop identifies the session by a long id and takes a force flag; Play below takes an
        /// admin flag and the current session id instead.
        /// </summary>
        Task<BleServiceResult> StopAsync(string userId, bool force, long sessionId, CancellationTokenSource cancellationTokenSource);

        Task<BleServiceResult> PlayAsync(string userId, bool isAdmin, long currentSessionId, CancellationTokenSource cancellationTokenSource);

        Task<BleServiceResult> WriteThreePhaseAutoSwitch(bool enable, CancellationTokenSource cancellation);

        Task<BleServiceResult> WriteSupplyGridCurrentExtendedRangeSensorOn(bool enable, CancellationTokenSource cancellation);

        Task<BleServiceResult> WriteOcppConfiguration(IWallboxDto wallbox, CancellationTokenSource cts);

        Task<BleServiceResult> WriteDryContactMode(DryContactModes mode, CancellationTokenSource cancellation);

        /// <summary>
        /// These two return plain bools synchronously, so they can be checked without awaiting
        /// anything.
        /// </summary>
        bool IsConnectedTo(string serialNumber);

        bool IsBluetoothStateOn();

        Task<BleServiceResult<string>> WriteDoubleThingsboardTokens(string primaryToken, string secondaryToken, CancellationTokenSource cancellation);

        /// <summary>
        /// Obsolete is set with error true, so any code that calls this member fails to compile,
        /// while implementers of the interface must still provide it.
        /// </summary>
        [Obsolete("Implement GetParametersWithSettings instead", true)]
        Task<BleServiceResult<IntResultDto>> GetMaxRechargePowerAsync(
            CancellationTokenSource cancellation,
            string swVersion,
            string fwVersion);
    }
}
