/*
 * Handles the indications that answer a parameters-read request. Each notification's bytes are
 * queued in Decoder until a full message is assembled, and then decoded as a parameters reply.
 * With no settings, the payload is copied into a wallbox DTO, the service is stopped and the
 * mode-specific configuration read on _bleService is chosen from the operating mode. With a
 * setting, only that one parameter is read and sent as a message. Status 4099, other failed
 * statuses and any thrown exception each end the read and send a message to the sender.
 */
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Extensions;
using vellevo;
using static vellevo.VelleVoEncoder;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.BLE.BleActions;

/// <summary>
/// Passes the device, sender, main thread and logger to the base action, and keeps the BLE service,
/// serial number and optional setting for use when the reply is complete.
/// </summary>
internal class ReadParameters : BaseAction
{
    /// <summary>
    /// Used only at the end of a full read, to request the configuration that matches the decoded
    /// operating mode.
    /// </summary>
    private readonly IBleService _bleService;
    /// <summary>
    /// Stamped on the wallbox DTO and its socket token, and sent as the payload of the
    /// wrong-installation-mode message.
    /// </summary>
    private readonly string _serialNumber;

    /// <summary>
    /// Null selects the full parameter read; a value selects a single-parameter read.
    /// </summary>
    private readonly ParametersSettings? _settings;

    public ReadParameters(IDevice device, ISendMessages sender, IBleService bleService, string serialNumber, IMainThread mainThread, ILogger logger, ParametersSettings? settings = null) : base(device, sender, mainThread, logger)
    {
        _bleService = bleService;
        _serialNumber = serialNumber;
        _settings = settings;
    }

    /// <summary>
    /// Runs once per indication, so Decoder holds bytes across calls and the fragments must arrive
    /// in order before a reply can be decoded.
    /// </summary>
    protected override async void OnConfigurationIndicationCharOnValueUpdated(object? sender, CharacteristicUpdatedEventArgs args)
    {
        var wallbox = new WallboxDto { SerialNumber = _serialNumber, WallboxAttribute = new WallboxAttributeDto() };
        try
        {
            var value = args.Characteristic.Value;
            Decoder.Enqueue(value);
            // Logs the fragment as comma-separated hex, so bytes 0x0A and 0xFF appear as "0A,FF";
            // an empty value makes Aggregate throw, and the catch block handles it.
            _logger.LogDebug("{@Title} {@Bytes}", "ReadParameters", value.Select(x => x.ToString("X2")).Aggregate((x, y) => x + "," + y));
            if (!Decoder.IsMessageComplete())
            {
                _logger.LogDebug("Continue reading parameters");
                // Leaves the queued bytes in Decoder and waits for the next indication.
                return;
            }

            var parametersResponse = Decoder.GetParametersReply();

            // Checked before the general success test, so this status gets its own message instead
            // of the generic payload failure.
            if ((int)parametersResponse.ResponseStatus.Status == 4099)
            {
                await StopServiceAsync();
                SendMessage(BleMessages.WrongWallboxPhaseInstallationMode, _serialNumber, null);
                return;
            }

            if (!parametersResponse.ResponseStatus.Status.Succeeded())
            {
                await StopServiceAsync();
                SendErrorMessage(BleDescriptions.PayloadResponseFailure.ToString());
                _logger.LogError("{@Method} {@Message}", nameof(Decoder.GetParametersReply), parametersResponse.ResponseStatus.ErrorMessage);
                return;
            }

            // A missing parameter falls back to false, an empty string or zero; SingleOrDefault
            // throws if a parameter appears twice, and the catch block handles that.
            if (!_settings.HasValue)
            {
                var areraEnabled = (bool?)parametersResponse?.Payload.SingleOrDefault(s => s.Parameter == ParameterName.AreraEnabled)?.Data ?? false;

                var autostart = false;
                var schedulingMode = false;
                // Uses FirstOrDefault, so a repeated AutoStart entry does not throw. Autostart
                // gives (true, false), NoAutostart gives (false, false) and Scheduling gives
                // (false, true); a missing or unlisted value leaves both flags false.
                switch ((AutoStartModes?)parametersResponse?.Payload.FirstOrDefault(s => s.Parameter == ParameterName.AutoStart)?.Data)
                {
                    case AutoStartModes.Autostart:
                        autostart = true;
                        schedulingMode = false;
                        break;
                    case AutoStartModes.NoAutostart:
                        autostart = false;
                        schedulingMode = false;
                        break;
                    case AutoStartModes.Scheduling:
                        autostart = false;
                        schedulingMode = true;
                        break;
                }

                var evseIsThreePhase = (bool?)parametersResponse?.Payload.SingleOrDefault(s => s.Parameter == ParameterName.EVSEIsThreePhase)?.Data ?? false;
                var wifiEnabled = (bool?)parametersResponse?.Payload.SingleOrDefault(s => s.Parameter == ParameterName.WifiEnabled)?.Data ?? false;
                var timestamp = (uint?)parametersResponse?.Payload.SingleOrDefault(s => s.Parameter == ParameterName.Timestamp)?.Data ?? 1;
                DateTimeOffset.FromUnixTimeSeconds(timestamp);
                var wifiSsid = (string?)parametersResponse?.Payload.SingleOrDefault(s => s.Parameter == ParameterName.WifiSSID)?.Data ?? string.Empty;
                var wifiPassword = (string?)parametersResponse?.Payload.SingleOrDefault(s => s.Parameter == ParameterName.WifiPassword)?.Data ?? string.Empty;

                var socketToken = (string?)parametersResponse?.Payload.SingleOrDefault(s => s.Parameter == ParameterName.SocketToken)?.Data ?? string.Empty;
                // Holds exactly one token, which pairs the socket token (empty if absent) with
                // this wallbox's serial number.
                var tbTokens = new List<SocketTokenDto>(1) { new SocketTokenDto(socketToken, _serialNumber) };

                var isOcppMode = (bool?)parametersResponse?.Payload.SingleOrDefault(s => s.Parameter == ParameterName.OcppMode)?.Data ?? false;
                var ocppServer = (string?)parametersResponse?.Payload.SingleOrDefault(s => s.Parameter == ParameterName.OcppServer)?.Data ?? string.Empty;
                var ocppId = (string?)parametersResponse?.Payload.SingleOrDefault(s => s.Parameter == ParameterName.OcppId)?.Data ?? string.Empty;

                var autoupdate = (bool?)parametersResponse?.Payload.SingleOrDefault(s => s.Parameter == ParameterName.AutoUpdate)?.Data ?? false;
                var operationgMode = parametersResponse.Payload.SingleOrDefault(s => s.Parameter == ParameterName.OperatingMode)?.Data ?? 0;
                var installationMaxCurr = (uint?)parametersResponse.Payload.SingleOrDefault(s => s.Parameter == ParameterName.InstallationMaxCurr)?.Data ?? (uint)0;
                var isMode2On = (bool?)parametersResponse.Payload.SingleOrDefault(s => s.Parameter == ParameterName.OnMode2)?.Data ?? false;
                var roamingToken = parametersResponse?.Payload.SingleOrDefault(s => s.Parameter == ParameterName.OcppRoamingToken)?.Data;


                _logger.LogDebug("Parameters version reading complete");
                wallbox.WallboxAttribute!.Arera = areraEnabled;
                wallbox.WallboxAttribute!.Autostart = autostart;
                wallbox.WallboxAttribute!.Scheduling = schedulingMode;
                wallbox.WallboxAttribute!.EVSEIsThreePhase = evseIsThreePhase;
                wallbox.WallboxAttribute!.WifiSSID = wifiSsid;
                wallbox.WallboxAttribute!.WifiEnabled = wifiEnabled;
                wallbox.WifiPassword = wifiPassword;
                wallbox.ThingsBoardTokens = tbTokens;
                // Interprets the value as Unix seconds in UTC, so 60 becomes one minute after the
                // epoch.
                wallbox.WallboxAttribute!.Updated = DateTimeOffset.FromUnixTimeSeconds(timestamp).UtcDateTime;
                wallbox.WallboxAttribute!.IsOcppMode = isOcppMode;
                wallbox.WallboxAttribute!.OcppServer = ocppServer;
                wallbox.WallboxAttribute!.OcppId = ocppId;
                wallbox.WallboxAttribute!.Autoupdate = autoupdate;
                wallbox.WallboxAttribute!.OperationgMode = (EVSEOperationgMode)operationgMode;
                wallbox.WallboxAttribute!.MaxInstallationCurrent = installationMaxCurr;
                wallbox.WallboxAttribute!.IsMode2On = isMode2On;


                // The service is stopped once the DTO is filled and before the follow-up
                // configuration request is made.
                await StopServiceAsync();

                var networkWallbox = NetworkWallboxDto.Create(wallbox);
                // Each of the six operating modes maps to one configuration request; any other
                // value throws, and the catch block reports it.
                switch (wallbox.WallboxAttribute.OperationgMode)
                {
                    case EVSEOperationgMode.State0:
                        await _bleService.InnerGetSSModeConfigAsync(networkWallbox);
                        break;
                    case EVSEOperationgMode.State1:
                        await _bleService.InnerGetMModeConfigAsync(networkWallbox);
                        break;
                    case EVSEOperationgMode.State2:
                        await _bleService.InnerGetSModeConfigAsync(networkWallbox);
                        break;
                    case EVSEOperationgMode.State3:
                        await _bleService.InnerGetSDModeConfigAsync(networkWallbox);
                        break;
                    case EVSEOperationgMode.State4:
                        await _bleService.InnerGetSCModeConfigAsync(networkWallbox);
                        break;
                    case EVSEOperationgMode.State5:
                        await _bleService.InnerGetLMSModeConfigAsync(networkWallbox);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                // MaxRechargePower is the only setting handled; any other value throws into the
                // catch block.
                switch (_settings)
                {
                    case ParametersSettings.MaxRechargePower:
                        // Defaults to 0 when the parameter is missing and is sent as an int, so a
                        // reading of 7400 is sent as 7400.
                        var maxRechargePower = (uint?)parametersResponse.Payload.SingleOrDefault(s => s.Parameter == ParameterName.MaxRechargePower)?.Data ?? (uint)0;
                        await StopServiceAsync();
                        SendMessage(BleMessages.MaxRechargePowerParameterRead, new IntResultDto((int)maxRechargePower), null);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
        catch (Exception ex)
        {
            // Handles decoding errors, duplicate parameters and unknown modes or settings. This
            // path calls StopEvents instead of StopServiceAsync and sends the exception text as
            // the error.
            _logger.LogError("{@Exception}", ex);
            StopEvents();
            SendErrorMessage(ex.Message);
        }
    }
}
