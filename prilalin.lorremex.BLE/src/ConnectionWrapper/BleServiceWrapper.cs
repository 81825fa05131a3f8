/*
 * Wraps an event-driven Bluetooth service so callers can await each charger operation and get a
 * typed BleServiceResult back. Each public async method puts a fresh TaskCompletionSource into the
 * field kept for that operation, registers a cancellation callback that faults it with a
 * TimeoutException, starts the request on IBleService and then awaits the source. Handlers that
 * SubscribeEvents registers on ISendMessages in the constructor complete those sources when a
 * BleMessage with a matching message constant arrives. A GenericErrorEvent completes every source
 * still waiting with an Error result. Because there is one field per operation kind, a new call of
 * the same kind replaces the source that the handlers and cancellation callbacks act on.
 */
using prilalin.lorremex.BLE.BleActions;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.common.MessagesCenter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace prilalin.lorremex.BLE.ConnectionWrapper;

/// <summary>
/// Every awaitable method here follows the same order: create the source, register the cancellation
/// callback, start the request, then await. Starting the request before creating the source would
/// let a fast reply meet the previous, already completed source (or null) and be dropped, leaving
/// the new wait to run until its token fires.
/// </summary>
public class BleServiceWrapper : IBleServiceWrapper
{
    /// <summary>
    /// Used here only to subscribe to reply messages; the wrapper publishes nothing through it.
    /// </summary>
    private readonly ISendMessages _sender;
    /// <summary>
    /// Starts each request. Awaiting these calls only covers starting the work; the data or
    /// acknowledgement arrives later as a message through _sender.
    /// </summary>
    private readonly IBleService _bleService;

    /// <summary>
    /// One pending-result source per operation kind. Each is null until its method is first called,
    /// which is why the handlers reach them with ?. and do nothing for messages that arrive before
    /// any call. A source stays in its field after it completes, and the WaitingForActivation
    /// checks keep a late or repeated message from setting it a second time.
    /// </summary>
    private TaskCompletionSource<BleServiceResult<string>> _tcsConnect;
    private TaskCompletionSource<BleServiceResult> _tcsDisconnect;
    private TaskCompletionSource<BleServiceResult<NetworkWallboxDto>> _tcsReadConfigurationDone;
    private TaskCompletionSource<BleServiceResult<string>> _tcsWriteConfigurationDone;
    private TaskCompletionSource<BleServiceResult<string>> _tcsWriteOperatingModeDone;
    private TaskCompletionSource<BleServiceResult<string>> _tcsUnlock;
    private TaskCompletionSource<BleServiceResult<ChargeSessionDto>> _tcsReadLastSession;
    private TaskCompletionSource<BleServiceResult<string>> _tcsWriteDayAccessTimeSlotsDone;
    private readonly TaskCompletionSource<BleServiceResult<List<ScheduleDto>>> _tcsReadDayAccessTimeSlotsDone;
    private TaskCompletionSource<BleServiceResult<EvseStateDto>> _tcsReadEvseStateDone;
    private TaskCompletionSource<BleServiceResult<NetworkDeviceStateDto>> _tcsReadNetworkDeviceDone;
    private TaskCompletionSource<BleServiceResult<EvseStateVerboseDto>> _tcsReadEvseStateVerboseDone;
    private TaskCompletionSource<BleServiceResult<OcppStateDto>> _tcsReadOcppStateDone;
    private TaskCompletionSource<BleServiceResult<WifiStateDto>> _tcsWifiStateDone;
    private TaskCompletionSource<BleServiceResult<List<WifiResultDto>>> _tcsScanWifi;
    private TaskCompletionSource<BleServiceResult<string>> _tcsWriteTimestampWithOffset;
    private TaskCompletionSource<BleServiceResult<IWallboxDto>> _tcsReadFwVersion;
    private TaskCompletionSource<BleServiceResult<string>> _tcsReadServerLink;
    private TaskCompletionSource<BleServiceResult<string>> _tcsWriteServerLink;
    private TaskCompletionSource<BleServiceResult> _tcsSetThreePhaseAutoSwitch;
    private TaskCompletionSource<BleServiceResult> _tcsWriteDryContactMode;
    private TaskCompletionSource<BleServiceResult> _tcsWriteOcppConfiguration;
    private TaskCompletionSource<BleServiceResult> _tcsWriteExternallyManagedMode;
    private TaskCompletionSource<BleServiceResult<string>> _tcsWriteTbToken;
    private TaskCompletionSource<BleServiceResult<CtInfoBoxDto>> _tcsReadCtBoxInfo;
    private TaskCompletionSource<BleServiceResult> _tcsStop;
    private TaskCompletionSource<BleServiceResult> _tcsPlay;
    private TaskCompletionSource<BleServiceResult> _tcsSetSupplyGridCurrentExtendedRangeSensor;
    private TaskCompletionSource<BleServiceResult<string>> _tcsWriteParametersWithSettingsDone;
    private TaskCompletionSource<BleServiceResult<string>> _tcsWriteDoubleThingsboardTokens;
    private TaskCompletionSource<BleServiceResult<IntResultDto>> _tcsGetMaxChargingCurrent;

    /// <summary>
    /// _sender is assigned before SubscribeEvents runs because every subscription goes through it.
    /// From then on replies are handled even while no call is in progress, but they only have an
    /// effect once a method has created the matching source.
    /// </summary>
    public BleServiceWrapper(ISendMessages sender, IBleService bleService)
    {
        _sender = sender;
        _bleService = bleService;

        SubscribeEvents();
    }

    /// <summary>
    /// Starts a scan-and-connect and waits for its outcome. Unlike the other methods it takes a
    /// bare CancellationToken and also hands it to ScanAsync, so one token both ends the scan and
    /// faults the wait. ConnectionDone gives Success with the message payload, EvseStateChange
    /// gives the EvseStateChange state with its payload, ConnectionNotFound gives ConnectionFailure
    /// with a fixed text, and GenericErrorEvent gives Error with the error description.
    /// </summary>
    public async Task<BleServiceResult<string>> ConnectAsync(ConnectBleRequest connectionRequest,
        CancellationToken cancellationToken)
    {
        // Created before ScanAsync is started, so a reply published while the scan is still
        // running already finds a waiting source.
        _tcsConnect = new TaskCompletionSource<BleServiceResult<string>>();
        // If the token fires while the source is still waiting, the callback faults it with a
        // TimeoutException, which the final await rethrows. Passing true asks for the callback to
        // run on the synchronization context captured here. If the token is already canceled,
        // Register runs the callback at once, so the wait is faulted before the scan starts. The
        // callback reads _tcsConnect when it runs, so it acts on whatever source the field holds
        // at that moment.
        cancellationToken.Register(() =>
        {
            if (_tcsConnect.Task.Status == TaskStatus.WaitingForActivation) _tcsConnect.SetException(new TimeoutException("Connect Async TimeOut"));
        }, true);

        // If ScanAsync throws, the exception reaches the caller and the source is left waiting.
        await _bleService.ScanAsync(connectionRequest, cancellationToken);

        // Ends when a handler sets a result or the cancellation callback faults the source,
        // whichever comes first; the other one then fails its status check and does nothing.
        return await _tcsConnect.Task;
    }

    /// <summary>
    /// Only the token of the given source is used; the source itself stays with the caller, who
    /// cancels and disposes it. A DisconnectionDone message completes the wait with the
    /// ConnectionLost state and no payload, and GenericErrorEvent completes it with Error.
    /// </summary>
    public async Task<BleServiceResult> DisconnectAsync(CancellationTokenSource cancellation)
    {
        _tcsDisconnect = new TaskCompletionSource<BleServiceResult>();
        cancellation.Token.Register(() =>
        {
            if (_tcsDisconnect.Task.Status == TaskStatus.WaitingForActivation)
                _tcsDisconnect.SetException(new TimeoutException("Disconnect Async TimeOut"));
        }, true);
        await _bleService.DisconnectAsync();

        return await _tcsDisconnect.Task;
    }

    /// <summary>
    /// Asks the charger to unlock for userId. The wait ends on UnlockDone, on UnlockError with the
    /// message's error description, or on GenericErrorEvent with Error; only a canceled token makes
    /// it throw.
    /// </summary>
    public async Task<BleServiceResult<string>> UnlockWithUserAsync(string userId,
     CancellationTokenSource cancellation)
    {
        _tcsUnlock = new TaskCompletionSource<BleServiceResult<string>>();
        cancellation.Token.Register(() =>
        {
            if (_tcsUnlock.Task.Status == TaskStatus.WaitingForActivation)
                _tcsUnlock.SetException(new TimeoutException("UnlockWithUserAsync Async TimeOut"));
        }, true);
        await _bleService.UnlockWithUserAsync(userId);

        return await _tcsUnlock.Task;
    }

    /// <summary>
    /// Takes no time value of its own. The wait ends on TimestampWithOffsetWritten with an empty
    /// payload, or on GenericErrorEvent with Error.
    /// </summary>
    public async Task<BleServiceResult<string>> WriteTimestampWithOffsetAsync(CancellationTokenSource cancellation)
    {
        _tcsWriteTimestampWithOffset = new TaskCompletionSource<BleServiceResult<string>>();
        cancellation.Token.Register(() =>
        {
            if (_tcsWriteTimestampWithOffset.Task.Status == TaskStatus.WaitingForActivation)
                _tcsWriteTimestampWithOffset.SetException(new TimeoutException(
                    "WriteTimestampWithOffset Async TimeOut"));
        }, true);
        await _bleService.WriteTimestampWithOffsetAsync();

        return await _tcsWriteTimestampWithOffset.Task;
    }
    /// <summary>
    /// The reply arrives as a BleMessage&lt;WallboxDto&gt; tagged FwVersionRead and is cast to
    /// IWallboxDto before being stored; a reply published under another payload type would not
    /// reach that handler. GenericErrorEvent gives Error with a null wallbox.
    /// </summary>
    public async Task<BleServiceResult<IWallboxDto>> ReadFwVersionAsync(CancellationTokenSource cancellation)
    {
        _tcsReadFwVersion = new TaskCompletionSource<BleServiceResult<IWallboxDto>>();
        cancellation.Token.Register(() =>
        {
            if (_tcsReadFwVersion.Task.Status == TaskStatus.WaitingForActivation)
                _tcsReadFwVersion.SetException(new TimeoutException("ReadFwVersionAsync Async TimeOut"));
        }, true);
        await _bleService.ReadFwVersionAsync();

        return await _tcsReadFwVersion.Task;
    }

    /// <summary>
    /// Ends on ServerLinkRead, keeping only the ServerLink string of the ReadServerLinkResponse
    /// payload, or on GenericErrorEvent with a null string.
    /// </summary>
    public async Task<BleServiceResult<string>> ReadServerLinkAsync(CancellationTokenSource cancellation)
    {
        _tcsReadServerLink = new TaskCompletionSource<BleServiceResult<string>>();
        cancellation.Token.Register(() =>
        {
            if (_tcsReadServerLink.Task.Status == TaskStatus.WaitingForActivation)
                _tcsReadServerLink.SetException(new TimeoutException("ReadServerLinkAsync Async TimeOut"));
        }, true);
        await _bleService.ReadServerLinkAsync();

        return await _tcsReadServerLink.Task;
    }

    /// <summary>
    /// esp and stm are forwarded to ReadParametersAsync. ParametersRead completes the wait with the
    /// device's NetworkWallboxDto. An EvseStateChange arriving first completes it instead under the
    /// EvseStateChange state, with a NetworkWallboxDto holding an empty NetworkDto and a WallboxDto
    /// that carries only the serial number from the message and an empty attribute object.
    /// GenericErrorEvent gives Error with a null payload, so callers need to check State before
    /// reading the payload.
    /// </summary>
    public async Task<BleServiceResult<NetworkWallboxDto>> ReadConfigurationAsync(string esp, string stm,
     CancellationTokenSource cancellation)
    {
        _tcsReadConfigurationDone = new TaskCompletionSource<BleServiceResult<NetworkWallboxDto>>();
        cancellation.Token.Register(() =>
        {
            if (_tcsReadConfigurationDone.Task.Status == TaskStatus.WaitingForActivation)
                _tcsReadConfigurationDone.SetException(new TimeoutException("ReadConfiguration Async TimeOut"));
        }, true);

        await _bleService.ReadParametersAsync(esp, stm);

        return await _tcsReadConfigurationDone.Task;
    }

    /// <summary>
    /// Picks the write call from the wallbox's operating mode and waits for the device to confirm.
    /// The wait ends on WriteConfigurationDone, on ConfigurationError or ConnectionError with the
    /// message's error description, or on GenericErrorEvent with Error.
    /// </summary>
    public async Task<BleServiceResult<string>> WriteConfigurationAsync(NetworkWallboxDto networkWallbox,
     CancellationTokenSource cancellation)
    {
        _tcsWriteConfigurationDone = new TaskCompletionSource<BleServiceResult<string>>();
        cancellation.Token.Register(() =>
        {
            if (_tcsWriteConfigurationDone.Task.Status == TaskStatus.WaitingForActivation)
                _tcsWriteConfigurationDone.SetException(new TimeoutException("WriteConfiguration Async TimeOut"));
        }, true);

        // Five operating modes are handled, each with its own write call on _bleService. Any other
        // value throws ArgumentOutOfRangeException before anything is written; that exception
        // reaches the caller, and the source created above is left waiting until the token fires.
        switch (networkWallbox.Wallbox.WallboxAttribute.OperationgMode)
        {
            case EVSEOperationgMode.SchuckoStandard:
                await _bleService.InnerSetSSModeConfigAsync(networkWallbox);
                break;
            case EVSEOperationgMode.Managed:
                await _bleService.InnerSetMModeConfigAsync(networkWallbox);

                break;
            case EVSEOperationgMode.Smile:
                await _bleService.InnerSetSModeConfigAsync(networkWallbox);
                break;
            case EVSEOperationgMode.SchuckoDevelopment:
                await _bleService.InnerSetSDModeConfigAsync(networkWallbox);
                break;
            case EVSEOperationgMode.SchuckoConsumerEditionStandard:
                await _bleService.InnerSetSCModeConfigAsync(networkWallbox);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return await _tcsWriteConfigurationDone.Task;
    }

    /// <summary>
    /// Forwards both the wallbox data and the settings to WriteParametersAsync. Completion comes
    /// from WriteSelectedModeConfigurationDone, which is reported under the WriteHardwareDone
    /// state, or from GenericErrorEvent with Error.
    /// </summary>
    public async Task<BleServiceResult<string>> WriteParametersWithSettingsAsync(NetworkWallboxDto networkWallbox, ParametersSettings settings, CancellationTokenSource cancellation)
    {
        _tcsWriteParametersWithSettingsDone = new TaskCompletionSource<BleServiceResult<string>>();
        cancellation.Token.Register(() =>
        {
            if (_tcsWriteParametersWithSettingsDone.Task.Status == TaskStatus.WaitingForActivation)
                _tcsWriteParametersWithSettingsDone.SetException(new TimeoutException("WriteParametersWithSettingsAsync Async TimeOut"));
        }, true);

        await _bleService.WriteParametersAsync(networkWallbox, settings);

        return await _tcsWriteParametersWithSettingsDone.Task;
    }

    /// <summary>
    /// networkWallbox is passed whole to InnerChangeOperatingModeAsync. The wait ends on
    /// WriteChangeOperatingModeDone, reported as WriteSelectedOperatingModeDone, or on
    /// GenericErrorEvent with Error.
    /// </summary>
    public async Task<BleServiceResult<string>> WriteChangeOperatingModeAsync(NetworkWallboxDto networkWallbox,
     CancellationTokenSource cancellation)
    {
        _tcsWriteOperatingModeDone = new TaskCompletionSource<BleServiceResult<string>>();
        cancellation.Token.Register(() =>
        {
            if (_tcsWriteOperatingModeDone.Task.Status == TaskStatus.WaitingForActivation)
                _tcsWriteOperatingModeDone.SetException(new TimeoutException("WriteChangeOperatingModeAsync Async TimeOut"));
        }, true);

        await _bleService.InnerChangeOperatingModeAsync(networkWallbox);

        return await _tcsWriteOperatingModeDone.Task;
    }

    /// <summary>
    /// Starts ReadLastChargeSessionStartTimeAsync for userId and returns the ChargeSessionDto from
    /// the ChargeSessionRead message under the ChargeSessionReaded state. GenericErrorEvent gives
    /// Error with a null session.
    /// </summary>
    public async Task<BleServiceResult<ChargeSessionDto>> GetLastChargeSessionAsync(string userId,
     CancellationTokenSource cancellation)
    {
        _tcsReadLastSession = new TaskCompletionSource<BleServiceResult<ChargeSessionDto>>();
        cancellation.Token.Register(() =>
        {
            if (_tcsReadLastSession.Task.Status == TaskStatus.WaitingForActivation)
                _tcsReadLastSession.SetException(new TimeoutException("GetLastChargeSession Async TimeOut"));
        }, true);
        await _bleService.ReadLastChargeSessionStartTimeAsync(userId);

        return await _tcsReadLastSession.Task;
    }

    /// <summary>
    /// Writes the access schedule one weekday at a time, waiting for each day's acknowledgement
    /// before sending the next. A day with no entry in the wallbox's Schedules, or every day when
    /// Schedules is null, is still sent, with an empty slot list. Only after seven
    /// DayAccessTimeslotsConfigWrited replies does it return a result of its own.
    /// </summary>
    public async Task<BleServiceResult<string>> WriteDayAccessTimeSlotsAsync(IWallboxDto wallboxDto, CancellationTokenSource cancellation)
    {
        // Enum.GetValues yields DayOfWeek from Sunday (0) to Saturday (6), so there are seven
        // writes in that order. Example: with Schedules holding only a Monday entry, Sunday goes
        // out empty, Monday carries GetConfig of that entry, and Tuesday to Saturday go out empty.
        foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
        {
            // A fresh source for each day, created before that day's write, so the
            // DayAccessTimeSlotsConfigWrited handler completes only the wait for the day just
            // sent.
            _tcsWriteDayAccessTimeSlotsDone = new TaskCompletionSource<BleServiceResult<string>>();
            var accessTimes = wallboxDto.WallboxAttribute.Schedules;

            // If several schedules share a day, FirstOrDefault takes the first one; the others for
            // that day are not sent.
            var config = new DayAccessTimeSlotsConfigByDayDto
            {
                Day = day,
                AccessTimesSlotsConfig = accessTimes is null || !accessTimes.Any(x => x.Day == day)
                    ? new List<DayAccessTimeSlotsConfigDto>()
                    : DayAccessTimeSlotsConfigDto.GetConfig(accessTimes.FirstOrDefault(x => x.Day == day))
            };


            // Each pass adds another registration on the same token, up to seven in all. They all
            // read the field when they fire, so a cancel faults only the current day's source; the
            // sources of earlier days are already complete and fail the status check. The
            // TimeoutException then leaves the loop through the await below and the remaining days
            // are not sent.
            cancellation.Token.Register(() =>
            {
                if (_tcsWriteDayAccessTimeSlotsDone.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteDayAccessTimeSlotsDone.SetException(new TimeoutException("WriteDayAccessTimeSlots Async TimeOut"));
            }, true);
            await _bleService.WriteDayAccessTimeSlotsAsync(config);

            // An Error result from a GenericErrorEvent completes this task without throwing. That
            // result is returned at once, and the remaining days are not sent.
            var dayResult = await _tcsWriteDayAccessTimeSlotsDone.Task;
            if (dayResult.State != ChargerServiceState.DayAccessTimeslotsConfigWrited)
                return dayResult;
        }

        // Built fresh with an empty payload rather than taken from the last day's reply; it is
        // reached only when all seven days were acknowledged.
        return BleServiceResultUtility.GetResult(ChargerServiceState.DayAccessTimeslotsConfigWrited, "");
    }
    /// <summary>
    /// Ends on EvseStateRead with its EvseStateDto, on EvseStateChange with the EvseStateChange
    /// state and a null payload, or on GenericErrorEvent with Error and a null payload, so callers
    /// need to check State before using the payload.
    /// </summary>
    public async Task<BleServiceResult<EvseStateDto>> GetEvseStateAsync(CancellationTokenSource cancellation)
    {
        _tcsReadEvseStateDone = new TaskCompletionSource<BleServiceResult<EvseStateDto>>();
        cancellation.Token.Register(() =>
        {
            if (_tcsReadEvseStateDone.Task.Status == TaskStatus.WaitingForActivation)
                _tcsReadEvseStateDone.SetException(new TimeoutException("GetEvseState Async TimeOut"));
        }, true);
        await _bleService.ReadEvseStateAsync();
        return await _tcsReadEvseStateDone.Task;
    }

    /// <summary>
    /// Reads only the max recharge power parameter for swVersion and fwVersion. The wait ends on
    /// MaxChargingCurrentRead.
    /// </summary>
    public async Task<BleServiceResult<IntResultDto>> GetMaxRechargePowerAsync(CancellationTokenSource cancellation, string swVersion, string fwVersion)
    {
        _tcsGetMaxChargingCurrent = new TaskCompletionSource<BleServiceResult<IntResultDto>>();
        cancellation.Token.Register(() =>
        {
            if (_tcsGetMaxChargingCurrent.Task.Status == TaskStatus.WaitingForActivation)
                _tcsGetMaxChargingCurrent.SetException(new TimeoutException("GetMaxRechargePowerAsync Async TimeOut"));
        }, true);
        // Shares ReadParametersAsync with ReadConfigurationAsync but passes
        // ParametersSettings.MaxRechargePower as a third argument. The result is built with
        // GetIntResult, and a GenericErrorEvent completes it with Error and a null value.
        await _bleService.ReadParametersAsync(swVersion, fwVersion, ParametersSettings.MaxRechargePower);
        return await _tcsGetMaxChargingCurrent.Task;
    }

    /// <summary>
    /// networkDeviceId is forwarded to ReadNetworkDeviceStateAsync; the NetworkDeviceStateRead
    /// reply is reported under NetworkStateRead. With one field for this read, a second call for
    /// another device id before the first ends makes the handler complete the newer source.
    /// </summary>
    public async Task<BleServiceResult<NetworkDeviceStateDto>> GetNetworkDeviceStateAsync(NetworkDeviceId networkDeviceId, CancellationTokenSource cancellation)
    {
        _tcsReadNetworkDeviceDone = new TaskCompletionSource<BleServiceResult<NetworkDeviceStateDto>>();
        cancellation.Token.Register(() =>
        {
            if (_tcsReadNetworkDeviceDone.Task.Status == TaskStatus.WaitingForActivation)
                _tcsReadNetworkDeviceDone.SetException(
                    new TimeoutException("GetNetworkDeviceStateAsync Async TimeOut"));
        }, true);
        await _bleService.ReadNetworkDeviceStateAsync(networkDeviceId);

        return await _tcsReadNetworkDeviceDone.Task;
    }
    /// <summary>
    /// Same shape as GetEvseStateAsync for the verbose state: EvseStateVerboseRead returns the
    /// payload, EvseStateChange ends the wait with a null payload, and GenericErrorEvent with
    /// Error.
    /// </summary>
    public async Task<BleServiceResult<EvseStateVerboseDto>> GetEvseStateVerboseAsync(CancellationTokenSource cancellation)
    {
        _tcsReadEvseStateVerboseDone = new TaskCompletionSource<BleServiceResult<EvseStateVerboseDto>>();
        cancellation.Token.Register(() =>
        {
            if (_tcsReadEvseStateVerboseDone.Task.Status == TaskStatus.WaitingForActivation)
                _tcsReadEvseStateVerboseDone.SetException(
                    new TimeoutException("GetEvseStateVerbose Async TimeOut"));
        }, true);
        await _bleService.ReadEvseVerboseStateAsync();

        return await _tcsReadEvseStateVerboseDone.Task;
    }
    /// <summary>
    /// Ends on OcppStateRead with the OcppStateDto payload, or on GenericErrorEvent with Error and
    /// a null payload.
    /// </summary>
    public async Task<BleServiceResult<OcppStateDto>> GetOcppStateAsync(CancellationTokenSource cancellation)
    {
        _tcsReadOcppStateDone = new TaskCompletionSource<BleServiceResult<OcppStateDto>>();
        cancellation.Token.Register(() =>
        {
            if (_tcsReadOcppStateDone.Task.Status == TaskStatus.WaitingForActivation)
                _tcsReadOcppStateDone.SetException(
                    new TimeoutException("GetOcppState Async TimeOut"));
        }, true);
        await _bleService.ReadOcppAsync();

        return await _tcsReadOcppStateDone.Task;
    }

    /// <summary>
    /// Ends on WifiStateRead with the WifiStateDto payload, or on GenericErrorEvent with Error and
    /// a null payload.
    /// </summary>
    public async Task<BleServiceResult<WifiStateDto>> GetWifiStateAsync(CancellationTokenSource cancellation)
    {
        _tcsWifiStateDone = new TaskCompletionSource<BleServiceResult<WifiStateDto>>();
        cancellation.Token.Register(() =>
        {
            if (_tcsWifiStateDone.Task.Status == TaskStatus.WaitingForActivation)
                _tcsWifiStateDone.SetException(
                    new TimeoutException("GetWifiStateAsync Async TimeOut"));
        }, true);
        await _bleService.ReadWifiStateAsync();

        return await _tcsWifiStateDone.Task;
    }

    /// <summary>
    /// Returns the scanned networks from WifiScanRead. The success path passes false as the last
    /// argument of GetResult, while the GenericErrorEvent path passes true together with a null
    /// list.
    /// </summary>
    public async Task<BleServiceResult<List<WifiResultDto>>> ScanWifiAsync(CancellationTokenSource cancellation)
    {
        _tcsScanWifi = new TaskCompletionSource<BleServiceResult<List<WifiResultDto>>>();
        cancellation.Token.Register(() =>
        {
            if (_tcsScanWifi.Task.Status == TaskStatus.WaitingForActivation)
                _tcsScanWifi.SetException(
                    new TimeoutException("ScanWifiAsync Async TimeOut"));
        }, true);
        await _bleService.ScanWifiAsync();

        return await _tcsScanWifi.Task;
    }

    public async Task<BleServiceResult<CtInfoBoxDto>> ReadCtBoxInfoAsync(CancellationTokenSource cancellation)
    {
        // The cancellation callback closes over this local instead of reading the field, so this
        // call's token can only fault this call's source, even if a later call has put a new
        // source into _tcsReadCtBoxInfo.
        var tcs = _tcsReadCtBoxInfo = new TaskCompletionSource<BleServiceResult<CtInfoBoxDto>>();
        cancellation.Token.Register(() =>
        {
            if (tcs.Task.Status == TaskStatus.WaitingForActivation)
                tcs.SetException(
                    new TimeoutException("ReadCtBoxInfo Async TimeOut"));
        }, true);
        await _bleService.ReadCtBoxInfoAsync();

        return await _tcsReadCtBoxInfo.Task;
    }

    /// <summary>
    /// Ends on ServerLinkWritten with an empty payload, or on GenericErrorEvent with Error.
    /// </summary>
    public async Task<BleServiceResult<string>> WriteServerLink(string serverLink, CancellationTokenSource cancellation)
    {
        _tcsWriteServerLink = new TaskCompletionSource<BleServiceResult<string>>();
        cancellation.Token.Register(() =>
        {
            if (_tcsWriteServerLink.Task.Status == TaskStatus.WaitingForActivation)
                _tcsWriteServerLink.SetException(
                    new TimeoutException("WriteServerLink Async TimeOut"));
        }, true);
        await _bleService.WriteServerLink(serverLink);

        return await _tcsWriteServerLink.Task;
    }
    /// <summary>
    /// Returns a non-generic result: ExternallyManagedModeWritten and GenericErrorEvent both build
    /// it with GetResultWithoutPayload.
    /// </summary>
    public async Task<BleServiceResult> WriteExternallyManagedMode(ExternallyManagedMode externallyManagedMode, CancellationTokenSource cancellation)
    {
        _tcsWriteExternallyManagedMode = new TaskCompletionSource<BleServiceResult>();
        cancellation.Token.Register(() =>
        {
            if (_tcsWriteExternallyManagedMode.Task.Status == TaskStatus.WaitingForActivation)
                _tcsWriteExternallyManagedMode.SetException(
                    new TimeoutException("WriteExternallyManagedMode Async TimeOut"));
        }, true);
        await _bleService.WriteExternallyManagedMode(externallyManagedMode);

        return await _tcsWriteExternallyManagedMode.Task;
    }

    /// <summary>
    /// Both enabling and disabling go through WriteThreePhaseAutoSwitchOn with the flag, and
    /// ThreePhaseAutoSwitchOnWritten ends the wait in either case; GenericErrorEvent ends it with
    /// Error.
    /// </summary>
    public async Task<BleServiceResult> WriteThreePhaseAutoSwitch(bool enable, CancellationTokenSource cancellation)
    {
        _tcsSetThreePhaseAutoSwitch = new TaskCompletionSource<BleServiceResult>();
        cancellation.Token.Register(() =>
        {
            if (_tcsSetThreePhaseAutoSwitch.Task.Status == TaskStatus.WaitingForActivation)
                _tcsSetThreePhaseAutoSwitch.SetException(
                    new TimeoutException("SetThreePhaseAutoSwitch Async TimeOut"));
        }, true);
        await _bleService.WriteThreePhaseAutoSwitchOn(enable);

        return await _tcsSetThreePhaseAutoSwitch.Task;
    }

    /// <summary>
    /// enable is forwarded as is, and SupplyGridCurrentExtendedRangeSensorOnWritten completes the
    /// wait whichever value was sent; GenericErrorEvent ends it with Error.
    /// </summary>
    public async Task<BleServiceResult> WriteSupplyGridCurrentExtendedRangeSensorOn(bool enable,
        CancellationTokenSource cancellation)
    {
        _tcsSetSupplyGridCurrentExtendedRangeSensor = new TaskCompletionSource<BleServiceResult>();
        cancellation.Token.Register(() =>
        {
            if (_tcsSetSupplyGridCurrentExtendedRangeSensor.Task.Status == TaskStatus.WaitingForActivation)
                _tcsSetSupplyGridCurrentExtendedRangeSensor.SetException(
                    new TimeoutException(
                        "SetSupplyGridCurrentExtendedRangeSensorOn Async TimeOut"));
        }, true);
        await _bleService.WriteSupplyGridCurrentExtendedRangeSensorOn(enable);

        return await _tcsSetSupplyGridCurrentExtendedRangeSensor.Task;
    }

    /// <summary>
    /// Ends on DryContactModeWritten or GenericErrorEvent, with no payload in either case.
    /// </summary>
    public async Task<BleServiceResult> WriteDryContactMode(DryContactModes mode, CancellationTokenSource cancellation)
    {
        _tcsWriteDryContactMode = new TaskCompletionSource<BleServiceResult>();
        cancellation.Token.Register(() =>
        {
            if (_tcsWriteDryContactMode.Task.Status == TaskStatus.WaitingForActivation)
                _tcsWriteDryContactMode.SetException(
                    new TimeoutException("WriteDryContactMode Async TimeOut"));
        }, true);
        await _bleService.WriteDryContactMode(mode);

        return await _tcsWriteDryContactMode.Task;
    }

    /// <summary>
    /// Sends both tokens in one SetDoubleThingsboardToken call. The acknowledging message is
    /// BleMessages.WriteDoubleThingsboardTokens, reported under WriteTokenDone; GenericErrorEvent
    /// gives Error.
    /// </summary>
    public async Task<BleServiceResult<string>> WriteDoubleThingsboardTokens(string primaryToken, string secondaryToken,
      CancellationTokenSource cancellation)
    {
        _tcsWriteDoubleThingsboardTokens = new TaskCompletionSource<BleServiceResult<string>>();
        cancellation.Token.Register(() =>
        {
            if (_tcsWriteDoubleThingsboardTokens.Task.Status == TaskStatus.WaitingForActivation)
                _tcsWriteDoubleThingsboardTokens.SetException(
                    new TimeoutException("WriteDoubleThingsboardTokens Async TimeOut"));
        }, true);
        await _bleService.SetDoubleThingsboardToken(primaryToken, secondaryToken);

        return await _tcsWriteDoubleThingsboardTokens.Task;
    }

    /// <summary>
    /// The whole wallbox DTO is forwarded; completion is OcppConfigurationWritten or
    /// GenericErrorEvent, both without payload.
    /// </summary>
    public async Task<BleServiceResult> WriteOcppConfiguration(IWallboxDto wallbox, CancellationTokenSource cancellation)
    {
        _tcsWriteOcppConfiguration = new TaskCompletionSource<BleServiceResult>();
        cancellation.Token.Register(() =>
        {
            if (_tcsWriteOcppConfiguration.Task.Status == TaskStatus.WaitingForActivation)
                _tcsWriteOcppConfiguration.SetException(
                    new TimeoutException("WriteOcppConfiguration Async TimeOut"));
        }, true);
        await _bleService.WriteOcppConfiguration(wallbox);

        return await _tcsWriteOcppConfiguration.Task;
    }

    /// <summary>
    /// Single-token write through WriteThingsboardToken; ThingsboardTokenWritten ends it with an
    /// empty string payload and GenericErrorEvent with Error.
    /// </summary>
    public async Task<BleServiceResult<string>> WriteTbToken(string token, CancellationTokenSource cancellation)
    {
        _tcsWriteTbToken = new TaskCompletionSource<BleServiceResult<string>>();
        cancellation.Token.Register(() =>
        {
            if (_tcsWriteTbToken.Task.Status == TaskStatus.WaitingForActivation)
                _tcsWriteTbToken.SetException(
                    new TimeoutException("WriteTbToken Async TimeOut"));
        }, true);
        await _bleService.WriteThingsboardToken(token);

        return await _tcsWriteTbToken.Task;
    }

    /// <summary>
    /// userId, force and sessionId are forwarded unchanged. WriteStopDone is reported as
    /// StateOfControlPilotWritten. On GenericErrorEvent the Error result carries an empty text, not
    /// the message's error description.
    /// </summary>
    public async Task<BleServiceResult> StopAsync(string userId, bool force, long sessionId, CancellationTokenSource cancellation)
    {
        _tcsStop = new TaskCompletionSource<BleServiceResult>();
        cancellation.Token.Register(() =>
        {
            if (_tcsStop.Task.Status == TaskStatus.WaitingForActivation)
                _tcsStop.SetException(
                    new TimeoutException("StopAsync Async TimeOut"));
        }, true);
        await _bleService.StopAsync(userId, force, sessionId);

        return await _tcsStop.Task;
    }

    /// <summary>
    /// Works like StopAsync: WritePlayDone is reported as StateOfPlayControlPilotWritten, and
    /// GenericErrorEvent gives Error with an empty text.
    /// </summary>
    public async Task<BleServiceResult> PlayAsync(string userId, bool isAdmin, long currentSessionId, CancellationTokenSource cancellation)
    {
        _tcsPlay = new TaskCompletionSource<BleServiceResult>();
        cancellation.Token.Register(() =>
        {
            if (_tcsPlay.Task.Status == TaskStatus.WaitingForActivation)
                _tcsPlay.SetException(
                    new TimeoutException("StopAsync Async TimeOut"));
        }, true);
        await _bleService.PlayAsync(userId, isAdmin, currentSessionId);

        return await _tcsPlay.Task;
    }

    /// <summary>
    /// Synchronous pass-through; it touches no pending source and waits for no message.
    /// </summary>
    public bool IsConnectedTo(string serialNumber)
    {
        return _bleService.IsConnectedTo(serialNumber);
    }

    /// <summary>
    /// Synchronous pass-through to _bleService, with no source or message involved.
    /// </summary>
    public bool IsBluetoothStateOn()
    {
        return _bleService.IsBluetoothStateOn();
    }
    /// <summary>
    /// Registers one handler per BleMessage payload type. Inside a handler each known message
    /// constant is tested with its own if, not else-if, and each branch completes only sources that
    /// are still WaitingForActivation. That check keeps SetResult from throwing
    /// InvalidOperationException on a source that already has a result or was faulted by a timeout.
    /// </summary>
    private void SubscribeEvents()
    {
        // String-payload messages. EvseStateChange can end up to four different waits at once,
        // each under the EvseStateChange state instead of the data that was asked for.
        _sender.Subscribe<BleMessage<string>>(this, m =>
        {
            if (m.Message == BleMessages.EvseStateChange)
            {
                if (_tcsConnect?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsConnect?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.EvseStateChange, m.Payload));

                // ReadConfigurationAsync receives a NetworkWallboxDto holding an empty NetworkDto
                // and a WallboxDto whose only data is the serial number from the payload.
                if (_tcsReadConfigurationDone?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsReadConfigurationDone?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.EvseStateChange, new NetworkWallboxDto(new NetworkDto(), new WallboxDto { SerialNumber = m.Payload, WallboxAttribute = new WallboxAttributeDto()
                    }),""));

                if (_tcsReadEvseStateDone?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsReadEvseStateDone?.SetResult(BleServiceResultUtility.GetResult<EvseStateDto>(ChargerServiceState.EvseStateChange, null, ""));

                if (_tcsReadEvseStateVerboseDone?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsReadEvseStateVerboseDone?.SetResult(BleServiceResultUtility.GetResult<EvseStateVerboseDto>(ChargerServiceState.EvseStateChange, null, ""));
            }

            // The usual successful end of ConnectAsync, passing the message payload through under
            // the Success state.
            if (m.Message == BleMessages.ConnectionDone)
            {
                if (_tcsConnect?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsConnect?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.Success,
                        m.Payload));
            }
        });

        // Only the ServerLink property of the response reaches the caller.
        _sender.Subscribe<BleMessage<ReadServerLinkResponse>>(this, m =>
        {
            if (m.Message == BleMessages.ServerLinkRead)
            {
                if (_tcsReadServerLink?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsReadServerLink?.SetResult(
                        BleServiceResultUtility.GetResult(ChargerServiceState.ServerLinkRead, m.Payload.ServerLink, ""));
            }
        });

        // Payload-less messages: acknowledgements of writes and the error events.
        // ErrorMessageDescription is read only in the error branches.
        _sender.Subscribe<BleMessage>(this, m =>
        {
            if (m.Message == BleMessages.DisconnectionDone)
            {
                if (_tcsDisconnect?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsDisconnect?.SetResult(BleServiceResultUtility.GetResultWithoutPayload(
                        ChargerServiceState.ConnectionLost));
            }

            // The scan finished without finding the device; the connect wait ends with
            // ConnectionFailure and a fixed text instead of throwing.
            if (m.Message == BleMessages.ConnectionNotFound)
            {
                if (_tcsConnect?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsConnect?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.ConnectionFailure, "Scan not found device."));
            }

            if (m.Message == BleMessages.TimestampWithOffsetWritten)
            {
                if (_tcsWriteTimestampWithOffset?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteTimestampWithOffset?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.TimestampWithOffsetWritten, ""));
            }

            if (m.Message == BleMessages.WriteConfigurationDone)
            {
                if (_tcsWriteConfigurationDone?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteConfigurationDone?.SetResult(
                        BleServiceResultUtility.GetResult(ChargerServiceState.WriteConfigurationDone, ""));
            }

            // Acknowledgement for WriteParametersWithSettingsAsync; its state is reported as
            // WriteHardwareDone.
            if (m.Message == BleMessages.WriteSelectedModeConfigurationDone)
            {
                if (_tcsWriteParametersWithSettingsDone?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteParametersWithSettingsDone?.SetResult(
                        BleServiceResultUtility.GetResult(ChargerServiceState.WriteHardwareDone, ""));
            }
            if (m.Message == BleMessages.WriteDoubleThingsboardTokens)
            {
                if (_tcsWriteDoubleThingsboardTokens?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteDoubleThingsboardTokens?.SetResult(
                        BleServiceResultUtility.GetResult(ChargerServiceState.WriteTokenDone, ""));
            }

            if (m.Message == BleMessages.WriteChangeOperatingModeDone)
            {
                if (_tcsWriteOperatingModeDone?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteOperatingModeDone?.SetResult(
                        BleServiceResultUtility.GetResult(ChargerServiceState.WriteSelectedOperatingModeDone, ""));
            }

            if (m.Message == BleMessages.UnlockDone)
            {
                if (_tcsUnlock?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsUnlock?.SetResult(
                        BleServiceResultUtility.GetResult(ChargerServiceState.UnlockDone, ""));
            }

            // Completes only the current day's source in WriteDayAccessTimeSlotsAsync, which then
            // moves on to the next day.
            if (m.Message == BleMessages.DayAccessTimeSlotsConfigWrited)
            {
                if (_tcsWriteDayAccessTimeSlotsDone?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteDayAccessTimeSlotsDone?.SetResult(
                        BleServiceResultUtility.GetResult(ChargerServiceState.DayAccessTimeslotsConfigWrited, ""));
            }

            if (m.Message == BleMessages.ServerLinkWritten)
            {
                if (_tcsWriteServerLink?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteServerLink?.SetResult(
                        BleServiceResultUtility.GetResult(ChargerServiceState.ServerLinkWritten, ""));
            }

            if (m.Message == BleMessages.ExternallyManagedModeWritten)
            {
                if (_tcsWriteExternallyManagedMode?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteExternallyManagedMode?.SetResult(
                        BleServiceResultUtility.GetResultWithoutPayload(ChargerServiceState.ExternallyManagedModeWritten));
            }

            if (m.Message == BleMessages.ThreePhaseAutoSwitchOnWritten)
            {
                if (_tcsSetThreePhaseAutoSwitch?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsSetThreePhaseAutoSwitch?.SetResult(
                        BleServiceResultUtility.GetResultWithoutPayload(ChargerServiceState.ThreePhaseAutoSwitchOnWritten));
            }

            if (m.Message == BleMessages.SupplyGridCurrentExtendedRangeSensorOnWritten)
            {
                if (_tcsSetSupplyGridCurrentExtendedRangeSensor?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsSetSupplyGridCurrentExtendedRangeSensor?.SetResult(
                        BleServiceResultUtility.GetResultWithoutPayload(ChargerServiceState
                            .SupplyGridCurrentExtendedRangeSensorOnWritten));
            }

            if (m.Message == BleMessages.DryContactModeWritten)
            {
                if (_tcsWriteDryContactMode?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteDryContactMode?.SetResult(BleServiceResultUtility.GetResultWithoutPayload(ChargerServiceState
                        .DryContactModeWritten));
            }

            if (m.Message == BleMessages.OcppConfigurationWritten)
            {
                if (_tcsWriteOcppConfiguration?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteOcppConfiguration?.SetResult(BleServiceResultUtility.GetResultWithoutPayload(ChargerServiceState
                        .OcppConfigurationWritten));
            }

            if (m.Message == BleMessages.ThingsboardTokenWritten)
            {
                if (_tcsWriteTbToken?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteTbToken?.SetResult(
                        BleServiceResultUtility.GetResult(ChargerServiceState.ThingsboardTokenWritten, ""));
            }

            // Acknowledgement for StopAsync, reported under StateOfControlPilotWritten with an
            // empty text.
            if (m.Message == BleMessages.WriteStopDone)
            {
                if (_tcsStop?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsStop?.SetResult(
                        BleServiceResultUtility.GetResultWithoutPayload(ChargerServiceState.StateOfControlPilotWritten, ""));
            }

            if (m.Message == BleMessages.WritePlayDone)
            {
                if (_tcsPlay?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsPlay?.SetResult(
                        BleServiceResultUtility.GetResultWithoutPayload(ChargerServiceState.StateOfPlayControlPilotWritten, ""));
            }

            // A refused unlock ends the unlock wait with UnlockError and the device's description.
            if (m.Message == BleMessages.UnlockError)
            {
                if (_tcsUnlock?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsUnlock?.SetResult(
                        BleServiceResultUtility.GetResult(ChargerServiceState.UnlockError, m.ErrorMessageDescription));
            }

            if (m.Message == BleMessages.ConfigurationError)
            {
                if (_tcsWriteConfigurationDone?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteConfigurationDone?.SetResult(
                        BleServiceResultUtility.GetResult(ChargerServiceState.WriteConfigurationError,
                            m.ErrorMessageDescription));
            }

            // Of all the pending operations, ConnectionError ends only the configuration write.
            if (m.Message == BleMessages.ConnectionError)
            {
                if (_tcsWriteConfigurationDone?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteConfigurationDone?.SetResult(
                        BleServiceResultUtility.GetResult(ChargerServiceState.ConnectionError,
                            m.ErrorMessageDescription));
            }

            // Ends every operation still waiting, whatever it was, with the Error state; each of
            // the thirty-one pending-result fields is checked here. So one error event makes all
            // concurrent calls return an Error result rather than wait for their tokens. Most
            // results carry m.ErrorMessageDescription; StopAsync and PlayAsync get an empty text.
            if (m.Message == BleMessages.GenericErrorEvent)
            {
                if (_tcsConnect?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsConnect?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.Error,
                        m.ErrorMessageDescription));

                if (_tcsDisconnect?.Task.Status == TaskStatus.WaitingForActivation)
                        _tcsDisconnect?.SetResult(BleServiceResultUtility.GetResultWithoutPayload(ChargerServiceState.Error,
                            m.ErrorMessageDescription));

                if (_tcsUnlock?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsUnlock?.SetResult(
                        BleServiceResultUtility.GetResult(ChargerServiceState.Error, m.ErrorMessageDescription));

                // Typed nulls such as (NetworkWallboxDto)null fix the generic type argument of
                // GetResult, so each result matches the result type of its source.
                if (_tcsReadConfigurationDone?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsReadConfigurationDone?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.Error,
                        (NetworkWallboxDto)null, m.ErrorMessageDescription));

                // GetIntResult builds the IntResultDto result, here with a null value.
                if (_tcsGetMaxChargingCurrent?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsGetMaxChargingCurrent?.SetResult(BleServiceResultUtility.GetIntResult(ChargerServiceState.Error,
                        null, m.ErrorMessageDescription));

                if (_tcsReadLastSession?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsReadLastSession?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.Error,
                        (ChargeSessionDto)null, m.ErrorMessageDescription));

                if (_tcsWriteConfigurationDone?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteConfigurationDone?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.Error,
                        m.ErrorMessageDescription));

                if (_tcsWriteParametersWithSettingsDone?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteParametersWithSettingsDone?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.Error,
                        m.ErrorMessageDescription));
                if (_tcsWriteDoubleThingsboardTokens?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteDoubleThingsboardTokens?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.Error,
                        m.ErrorMessageDescription));

                if (_tcsWriteOperatingModeDone?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteOperatingModeDone?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.Error,
                        m.ErrorMessageDescription));

                if (_tcsWriteDayAccessTimeSlotsDone?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteDayAccessTimeSlotsDone?.SetResult(
                        BleServiceResultUtility.GetResult(ChargerServiceState.Error, m.ErrorMessageDescription));

                if (_tcsReadDayAccessTimeSlotsDone?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsReadDayAccessTimeSlotsDone?.SetResult(
                        BleServiceResultUtility.GetResult(ChargerServiceState.Error, (List<ScheduleDto>)null,
                            m.ErrorMessageDescription));
                if (_tcsReadNetworkDeviceDone?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsReadNetworkDeviceDone?.SetResult(
                        BleServiceResultUtility.GetResult(ChargerServiceState.Error,
                            (NetworkDeviceStateDto)null,
                            m.ErrorMessageDescription));

                if (_tcsReadEvseStateDone?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsReadEvseStateDone?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.Error,
                        (EvseStateDto)null,
                        m.ErrorMessageDescription));
                if (_tcsReadEvseStateVerboseDone?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsReadEvseStateVerboseDone?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.Error,
                        (EvseStateVerboseDto)null,
                        m.ErrorMessageDescription));

                if (_tcsWifiStateDone?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWifiStateDone?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.Error,
                        (WifiStateDto)null,
                        m.ErrorMessageDescription));

                // The scan error passes true as the final argument, where WifiScanRead passes
                // false.
                if (_tcsScanWifi?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsScanWifi?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.Error,
                        (List<WifiResultDto>)null,
                        m.ErrorMessageDescription, true));

                if (_tcsWriteTimestampWithOffset?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteTimestampWithOffset?.SetResult(
                        BleServiceResultUtility.GetResult(ChargerServiceState.Error, m.ErrorMessageDescription));

                if (_tcsReadOcppStateDone?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsReadOcppStateDone?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.Error,
                        (OcppStateDto)null,
                        m.ErrorMessageDescription));

                if (_tcsReadFwVersion?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsReadFwVersion?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.Error, (IWallboxDto)null,
                        m.ErrorMessageDescription));

                if (_tcsReadCtBoxInfo?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsReadCtBoxInfo?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.Error,
                        (CtInfoBoxDto)null,
                        m.ErrorMessageDescription));
                if (_tcsReadServerLink?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsReadServerLink?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.Error,
                        (string)null,
                        m.ErrorMessageDescription));
                if (_tcsWriteServerLink?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteServerLink?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.Error,
                        m.ErrorMessageDescription));

                if (_tcsWriteExternallyManagedMode?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteExternallyManagedMode?.SetResult(BleServiceResultUtility.GetResultWithoutPayload(ChargerServiceState.Error, m.ErrorMessageDescription));

                if (_tcsWriteTbToken?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteTbToken?.SetResult(
                        BleServiceResultUtility.GetResult(ChargerServiceState.Error, m.ErrorMessageDescription));

                // Stop and Play get an empty text here, not the message's error description.
                if (_tcsStop?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsStop?.SetResult(
                        BleServiceResultUtility.GetResultWithoutPayload(ChargerServiceState.Error, ""));

                if (_tcsPlay?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsPlay?.SetResult(
                        BleServiceResultUtility.GetResultWithoutPayload(ChargerServiceState.Error, ""));

                if (_tcsSetThreePhaseAutoSwitch?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsSetThreePhaseAutoSwitch?.SetResult(
                        BleServiceResultUtility.GetResultWithoutPayload(ChargerServiceState.Error,
                            m.ErrorMessageDescription));

                if (_tcsSetSupplyGridCurrentExtendedRangeSensor?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsSetSupplyGridCurrentExtendedRangeSensor?.SetResult(
                        BleServiceResultUtility.GetResultWithoutPayload(ChargerServiceState.Error,
                            m.ErrorMessageDescription));

                if (_tcsWriteDryContactMode?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteDryContactMode?.SetResult(BleServiceResultUtility.GetResultWithoutPayload(ChargerServiceState.Error,
                        m.ErrorMessageDescription));

                if (_tcsWriteOcppConfiguration?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsWriteOcppConfiguration?.SetResult(BleServiceResultUtility.GetResultWithoutPayload(ChargerServiceState.Error,
                        m.ErrorMessageDescription));
            }
        });

        // Full parameter set for ReadConfigurationAsync, returned under ReadConfigurationDone.
        _sender.Subscribe<BleMessage<NetworkWallboxDto>>(this, m =>
        {
            if (m.Message == BleMessages.ParametersRead)
            {
                if (_tcsReadConfigurationDone?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsReadConfigurationDone?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.ReadConfigurationDone, m.Payload, ""));
            }
        });

        _sender.Subscribe<BleMessage<ChargeSessionDto>>(this, m =>
        {
            if (m.Message == BleMessages.ChargeSessionRead)
            {
                if (_tcsReadLastSession?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsReadLastSession?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.ChargeSessionReaded, m.Payload, ""));
            }
        });

        // Reply for GetMaxRechargePowerAsync, built with GetIntResult under
        // MaxChargingCurrentRead.
        _sender.Subscribe<BleMessage<IntResultDto>>(this, m =>
        {
            if (m.Message == BleMessages.MaxChargingCurrentRead)
            {
                if (_tcsGetMaxChargingCurrent?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsGetMaxChargingCurrent?.SetResult(BleServiceResultUtility.GetIntResult(ChargerServiceState.MaxChargingCurrentRead, m.Payload, ""));
            }
        });

        // Turns one day's slot configuration into a single ScheduleDto for that day and completes
        // _tcsReadDayAccessTimeSlotsDone if it is waiting.
        _sender.Subscribe<BleMessage<DayAccessTimeSlotsConfigByDayDto>>(this, m =>
        {
            if (m.Message == BleMessages.DayAccessTimeslotsConfigReaded)
            {
                var  schedule = new ScheduleDto
                {
                    Day = m.Payload.Day
                };
                var schedules = new List<ScheduleDto>();

                // Only the first three slots are mapped, to Start1/End1 through Start3/End3; slots
                // from index 3 on are passed over by the loop. With fewer slots, the later Start
                // and End properties keep whatever value a new ScheduleDto has.
                for (var i = 0; i < m.Payload.AccessTimesSlotsConfig.Count(); i++)
                {
                    if(i == 0)
                    {
                        var timeslots_0 = m.Payload.AccessTimesSlotsConfig.ElementAt(i);
                        // Hours and minutes are joined as text and parsed, so 8 and 5 give "8:5",
                        // which TimeSpan.Parse reads as 08:05; a pair it cannot parse throws
                        // inside this handler.
                        schedule.Start1 = TimeSpan.Parse($"{timeslots_0.StartHours}:{timeslots_0.StartMinutes}");
                        schedule.End1 = TimeSpan.Parse($"{timeslots_0.StopHours}:{timeslots_0.StopMinutes}");
                    }

                    if (i == 1)
                    {
                        var timeslots_1 = m.Payload.AccessTimesSlotsConfig.ElementAt(i);
                        schedule.Start2 = TimeSpan.Parse($"{timeslots_1.StartHours}:{timeslots_1.StartMinutes}");
                        schedule.End2 = TimeSpan.Parse($"{timeslots_1.StopHours}:{timeslots_1.StopMinutes}");
                    }

                    if (i == 2)
                    {
                        var timeslots_2 = m.Payload.AccessTimesSlotsConfig.ElementAt(i);
                        schedule.Start3 = TimeSpan.Parse($"{timeslots_2.StartHours}:{timeslots_2.StartMinutes}");
                        schedule.End3 = TimeSpan.Parse($"{timeslots_2.StopHours}:{timeslots_2.StopMinutes}");
                    }
                }

                // The list built here holds exactly this one schedule.
                schedules.Add(schedule);

                if (_tcsReadDayAccessTimeSlotsDone?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsReadDayAccessTimeSlotsDone?.SetResult(BleServiceResultUtility.GetResult(
                        ChargerServiceState.TimeslotsConfigsForUserReaded, schedules, ""));
            }
        });

        _sender.Subscribe<BleMessage<EvseStateDto>>(this, m =>
        {
            if (m.Message == BleMessages.EvseStateRead)
            {
                if (_tcsReadEvseStateDone?.Task.Status == TaskStatus.WaitingForActivation)
                {
                    _tcsReadEvseStateDone?.SetResult(BleServiceResultUtility.GetResult(
                        ChargerServiceState.EvseStateRead, m.Payload, ""));
                }
            }
        });

        _sender.Subscribe<BleMessage<NetworkDeviceStateDto>>(this, m =>
        {
            if (m.Message == BleMessages.NetworkDeviceStateRead)
            {
                if (_tcsReadNetworkDeviceDone?.Task.Status == TaskStatus.WaitingForActivation)
                {
                    _tcsReadNetworkDeviceDone?.SetResult(BleServiceResultUtility.GetResult(
                        ChargerServiceState.NetworkStateRead, m.Payload, ""));
                }
            }
        });

        _sender.Subscribe<BleMessage<EvseStateVerboseDto>>(this, m =>
        {
            if (m.Message == BleMessages.EvseStateVerboseRead)
            {
                if (_tcsReadEvseStateVerboseDone?.Task.Status == TaskStatus.WaitingForActivation)
                {
                    _tcsReadEvseStateVerboseDone?.SetResult(BleServiceResultUtility.GetResult(
                        ChargerServiceState.EvseStateVerboseRead, m.Payload, ""));
                }
            }
        });

        _sender.Subscribe<BleMessage<OcppStateDto>>(this, m =>
        {
            if (m.Message == BleMessages.OcppStateRead)
            {
                if (_tcsReadOcppStateDone?.Task.Status == TaskStatus.WaitingForActivation)
                {
                    _tcsReadOcppStateDone?.SetResult(BleServiceResultUtility.GetResult(
                        ChargerServiceState.OcppStateRead, m.Payload, ""));
                }
            }
        });

        _sender.Subscribe<BleMessage<WifiStateDto>>(this, m =>
        {
            if (m.Message == BleMessages.WifiStateRead)
            {
                if (_tcsWifiStateDone?.Task.Status == TaskStatus.WaitingForActivation)
                {
                    _tcsWifiStateDone?.SetResult(BleServiceResultUtility.GetResult(
                        ChargerServiceState.WifiStateRead, m.Payload, ""));
                }
            }
        });

        _sender.Subscribe<BleMessage<List<WifiResultDto>>>(this, m =>
        {
            if (m.Message == BleMessages.WifiScanRead)
            {
                if (_tcsScanWifi?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsScanWifi?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.WifiScanRead,
                        m.Payload, "", false));
            }
        });
        // Firmware reply; the WallboxDto payload is cast to IWallboxDto to match the result type
        // of ReadFwVersionAsync.
        _sender.Subscribe<BleMessage<WallboxDto>>(this, m =>
        {
            if (m.Message == BleMessages.FwVersionRead)
            {
                if (_tcsReadFwVersion?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsReadFwVersion?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState.FwVersionRead, (IWallboxDto)m.Payload, ""));
            }
        });
        _sender.Subscribe<BleMessage<CtInfoBoxDto>>(this, m =>
        {
            if (m.Message == BleMessages.CtBoxInfoRead)
            {
                if (_tcsReadCtBoxInfo?.Task.Status == TaskStatus.WaitingForActivation)
                    _tcsReadCtBoxInfo?.SetResult(BleServiceResultUtility.GetResult(ChargerServiceState
                        .CtBoxInfoRead, m.Payload, ""));
            }
        });
    }

    /// <summary>
    /// Creates a self-cancelling source for the calls above: the Wallbox network type gets
    /// LongCancellationTokenTimeout, every other type MediumCancellationTokenTimeout. When the
    /// delay runs out, the registered callbacks fault any still-waiting source with a
    /// TimeoutException. The caller owns the returned source.
    /// </summary>
    public static CancellationTokenSource GetCancellationTokenSource(NetworkType networkType)
    {
        return new CancellationTokenSource(networkType == NetworkType.Wallbox ? BleServiceWrapperConsts.LongCancellationTokenTimeout : BleServiceWrapperConsts.MediumCancellationTokenTimeout);
    }
}
