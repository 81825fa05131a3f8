/*
 * Wraps a BleServiceWrapper so that nearly every device operation runs through an
 * ITaskSynchronizer instead of being called directly. Each async method builds a lambda that
 * captures its arguments and awaits the matching inner call. It hands that lambda to
 * EnqueueCommand and returns whatever the synchronizer yields. The inner operation therefore
 * starts only when the synchronizer invokes the lambda, so ordering and overlap between commands
 * are decided there. Only IsBluetoothStateOn and IsConnectedTo skip the synchronizer and read the
 * inner wrapper straight away.
 */
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.BLE.ConnectionWrapper;

public class SyncronizedBleServiceWrapper:IBleServiceWrapper
{
    /// <summary>
    /// This is the concrete inner wrapper that does the actual work. It is typed as the class
    /// rather than as IBleServiceWrapper, so only that implementation can be wrapped here.
    /// </summary>
    private readonly BleServiceWrapper _bleServiceWrapper;
    /// <summary>
    /// Shared by every queued method, so all commands issued through one instance pass through this
    /// single synchronizer.
    /// </summary>
    private readonly ITaskSynchronizer _taskSynchronizer;

    /// <summary>
    /// Neither argument is checked for null here, so a null shows up only when a method first uses
    /// that field.
    /// </summary>
    public SyncronizedBleServiceWrapper(BleServiceWrapper bleServiceWrapper, ITaskSynchronizer taskSynchronizer)
    {
        _bleServiceWrapper = bleServiceWrapper;
        _taskSynchronizer = taskSynchronizer;
    }
    
    
    /// <summary>
    /// The token goes only to the inner ConnectAsync, not to EnqueueCommand, so the synchronizer
    /// itself never receives it; unlike the other methods, this one takes a token rather than a
    /// source.
    /// </summary>
    public async Task<BleServiceResult<string>> ConnectAsync(ConnectBleRequest connectionRequest, CancellationToken cancellationToken)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.ConnectAsync(connectionRequest, cancellationToken);
        });
    }

    /// <summary>
    /// Disconnect gets no special path: it goes through EnqueueCommand like the reads and writes,
    /// so its timing relative to other commands is set by the synchronizer.
    /// </summary>
    public async Task<BleServiceResult> DisconnectAsync(CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.DisconnectAsync(cancellation);
        });
    }

    /// <summary>
    /// Unlike GetEvseStateVerboseAsync below, this plain state read passes no name to
    /// EnqueueCommand.
    /// </summary>
    public async Task<BleServiceResult<EvseStateDto>> GetEvseStateAsync(CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.GetEvseStateAsync(cancellation);
        });
    }

    public async Task<BleServiceResult<NetworkDeviceStateDto>> GetNetworkDeviceStateAsync(
        NetworkDeviceId networkDeviceId,
        CancellationTokenSource cancellation)
    {
        // Besides the lambda, the method name is passed to EnqueueCommand. Only this method,
        // GetEvseStateVerboseAsync, WriteChangeOperatingModeAsync and WriteConfigurationAsync do
        // so; the rest pass the lambda alone.
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.GetNetworkDeviceStateAsync(networkDeviceId, cancellation);
        }, nameof(GetNetworkDeviceStateAsync));
    }

    public async Task<BleServiceResult<EvseStateVerboseDto>> GetEvseStateVerboseAsync(
        CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.GetEvseStateVerboseAsync(cancellation);
        },nameof(GetEvseStateVerboseAsync));
    }

    /// <summary>
    /// userId is captured by the lambda and is read only when the synchronizer runs it, not when
    /// this method is called.
    /// </summary>
    public async Task<BleServiceResult<ChargeSessionDto>> GetLastChargeSessionAsync(string userId,
        CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.GetLastChargeSessionAsync(userId, cancellation);
        });
    }

    public async Task<BleServiceResult<OcppStateDto>> GetOcppStateAsync(CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.GetOcppStateAsync(cancellation);
        });
    }

    public async Task<BleServiceResult<WifiStateDto>> GetWifiStateAsync(CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.GetWifiStateAsync(cancellation);
        });
    }

    /// <summary>
    /// Reads the inner wrapper directly, outside the synchronizer, so it returns without waiting
    /// for any enqueued command to finish.
    /// </summary>
    public bool IsBluetoothStateOn()
    {
        return _bleServiceWrapper.IsBluetoothStateOn();
    }

    /// <summary>
    /// Queued like the other commands, so this write waits for any command already in the queue.
    /// </summary>
    public async Task<BleServiceResult<string>> WriteDoubleThingsboardTokens(
        string primaryToken,
        string secondaryToken,
        CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.WriteDoubleThingsboardTokens(primaryToken, secondaryToken, cancellation);
        });
    }

    /// <summary>
    /// Also bypasses the synchronizer, so it reflects the inner wrapper's state at the moment of
    /// the call, without waiting for enqueued connects or disconnects to run.
    /// </summary>
    public bool IsConnectedTo(string serialNumber)
    {
       return _bleServiceWrapper.IsConnectedTo(serialNumber);
    }

    /// <summary>
    /// All four arguments are captured by the lambda and forwarded unchanged. Passing the source
    /// rather than its token gives the inner call access to the source itself.
    /// </summary>
    public async Task<BleServiceResult> PlayAsync(string userId,
        bool isAdmin,
        long currentSessionId,
        CancellationTokenSource cancellationTokenSource)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.PlayAsync(userId, isAdmin, currentSessionId,cancellationTokenSource);
        });
    }

    public async Task<BleServiceResult<NetworkWallboxDto>> ReadConfigurationAsync(string esp,
        string stm,
        CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.ReadConfigurationAsync(esp, stm, cancellation);
        });
    }

    public async Task<BleServiceResult<CtInfoBoxDto>> ReadCtBoxInfoAsync(CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.ReadCtBoxInfoAsync(cancellation);
        });
    }

    /// <summary>
    /// The result is typed as the IWallboxDto interface; this wrapper forwards whatever concrete
    /// object the inner call returns.
    /// </summary>
    public async Task<BleServiceResult<IWallboxDto>> ReadFwVersionAsync(CancellationTokenSource cancellation)
    {
        // This expression-bodied lambda awaits the inner call exactly as the block-bodied lambdas
        // elsewhere do.
        return await _taskSynchronizer.EnqueueCommand(async () =>
            await _bleServiceWrapper.ReadFwVersionAsync(cancellation));
    }

    public async Task<BleServiceResult<string>> ReadServerLinkAsync(CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
            await _bleServiceWrapper.ReadServerLinkAsync(cancellation));
    }

    public async Task<BleServiceResult<List<WifiResultDto>>> ScanWifiAsync(CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.ScanWifiAsync(cancellation);
        });
    }

    /// <summary>
    /// Like PlayAsync, this returns the non-generic BleServiceResult, so callers get no typed value
    /// back.
    /// </summary>
    public async Task<BleServiceResult> StopAsync(string userId,
        bool force,
        long sessionId,
        CancellationTokenSource cancellationTokenSource)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.StopAsync(userId, force, sessionId, cancellationTokenSource);
        });
    }

    public async Task<BleServiceResult<string>> UnlockWithUserAsync(string userId, CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.UnlockWithUserAsync(userId, cancellation);
        });
    }

    public async Task<BleServiceResult<string>> WriteChangeOperatingModeAsync(NetworkWallboxDto networkWallbox,
        CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.WriteChangeOperatingModeAsync(networkWallbox, cancellation);
        },nameof(WriteChangeOperatingModeAsync));
    }

    public async Task<BleServiceResult<string>> WriteConfigurationAsync(NetworkWallboxDto networkWallbox,
        CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.WriteConfigurationAsync(networkWallbox, cancellation);
        },nameof(WriteConfigurationAsync));
    }

    /// <summary>
    /// The wallbox is passed as the IWallboxDto interface here, whereas the configuration writes
    /// take a NetworkWallboxDto; it is forwarded untouched.
    /// </summary>
    public async Task<BleServiceResult<string>> WriteDayAccessTimeSlotsAsync(IWallboxDto wallboxDto,
        CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.WriteDayAccessTimeSlotsAsync(wallboxDto, cancellation);
        });
    }

    public async Task<BleServiceResult> WriteDryContactMode(DryContactModes mode, CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.WriteDryContactMode(mode, cancellation);
        });
    }

    public async Task<BleServiceResult> WriteExternallyManagedMode(ExternallyManagedMode externallyManagedMode,
        CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.WriteExternallyManagedMode(externallyManagedMode, cancellation);
        });
    }

    public async Task<BleServiceResult> WriteOcppConfiguration(IWallboxDto wallbox, CancellationTokenSource cts)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.WriteOcppConfiguration(wallbox, cts);
        });
    }

    /// <summary>
    /// WriteMaxRechargePower and WriteScenarioAsync below call this same inner method with the same
    /// three arguments.
    /// </summary>
    public async Task<BleServiceResult<string>> WriteParametersWithSettingsAsync(NetworkWallboxDto networkWallbox,
            ParametersSettings settings,
            CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.WriteParametersWithSettingsAsync(networkWallbox, settings, cancellation);
        });
    }

    public async Task<BleServiceResult<string>> WriteServerLink(string serverLink, CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
            await _bleServiceWrapper.WriteServerLink(serverLink, cancellation));
    }

    public async Task<BleServiceResult> WriteSupplyGridCurrentExtendedRangeSensorOn(
        bool enable,
         CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.WriteSupplyGridCurrentExtendedRangeSensorOn(enable, cancellation);
        });

    }

    public async Task<BleServiceResult<string>> WriteTbToken(string token, CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.WriteTbToken(token, cancellation);
        });
    }

    public async Task<BleServiceResult> WriteThreePhaseAutoSwitch(bool enable,
        CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.WriteThreePhaseAutoSwitch(enable, cancellation);
        });
    }

    /// <summary>
    /// Only the cancellation source is passed; no time value is supplied from this side.
    /// </summary>
    public async Task<BleServiceResult<string>> WriteTimestampWithOffsetAsync(
        CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.WriteTimestampWithOffsetAsync(cancellation);
        });
    }
    /// <summary>
    /// The parameter order puts the cancellation source first, followed by the two version strings,
    /// and the lambda forwards them in that same order.
    /// </summary>
    public async Task<BleServiceResult<IntResultDto>> GetMaxRechargePowerAsync(
        CancellationTokenSource cancellation,
        string swVersion,
        string fwVersion)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.GetMaxRechargePowerAsync(cancellation, swVersion, fwVersion);
        });
    }

    /// <summary>
    /// Delegates to the inner WriteParametersWithSettingsAsync rather than to a dedicated inner
    /// method. What it writes is therefore decided by networkWallbox and settings, and this name
    /// adds no behaviour of its own.
    /// </summary>
    public async Task<BleServiceResult<string>> WriteMaxRechargePower(
        NetworkWallboxDto networkWallbox,
        ParametersSettings settings,
        CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.WriteParametersWithSettingsAsync(networkWallbox, settings, cancellation);
        });
    }

    /// <summary>
    /// Same body as WriteMaxRechargePower: another entry point to the inner
    /// WriteParametersWithSettingsAsync that differs from it only in name.
    /// </summary>
    public async Task<BleServiceResult<string>> WriteScenarioAsync(NetworkWallboxDto networkWallbox,
        ParametersSettings settings, CancellationTokenSource cancellation)
    {
        return await _taskSynchronizer.EnqueueCommand(async () =>
        {
            return await _bleServiceWrapper.WriteParametersWithSettingsAsync(networkWallbox, settings, cancellation);
        });
    }
    
   
}
