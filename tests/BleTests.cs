using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging.Abstractions;
using Plugin.BLE;
using Plugin.BLE.Abstractions.EventArgs;
using prilalin.lorremex.BLE;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Helpers;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Models;
using prilalin.lorremex.services.AutoMapper;
using prilalin.lorremex.services.Services;
using vellevo;
using Xunit;
using SimulatedWallbox = Plugin.BLE.Simulator.Wallbox;

namespace prilalin.lorremex.Tests;

/// <summary>
/// The BLE layer built as the app registers it (BleService, BleServiceWrapper behind
/// SyncronizedBleServiceWrapper) against the simulated wallbox behind the Plugin.BLE stand-in.
/// Each test starts connected to a fresh wallbox, with an offline OTA configuration in a new
/// database that lets the DB07 profile manage the dry contact and the max recharge power.
/// </summary>
[Collection("Database")]
public class BleTests : IClassFixture<BleTests.Ble>, IAsyncLifetime
{
    /// <summary>
    /// Esp and Stm are the versions NewWallbox stamps on each wallbox and the ones passed to the
    /// configuration reads.
    /// </summary>
    private const string Serial = "23DB070001", Esp = "1.2.0", Stm = "1.2.0", User = "user-1";

    private readonly Ble _ble;
    private readonly IBleServiceWrapper _wrapper;
    private readonly TempFolder _folder;
    /// <summary>
    /// Every token source a test creates lands here, so DisposeAsync can dispose it before the next
    /// test starts.
    /// </summary>
    private readonly List<CancellationTokenSource> _timeouts = [];

    public BleTests(Ble ble, TempFolder folder)
    {
        _ble = ble;
        _wrapper = ble.Wrapper;
        _folder = folder;
    }

    public async Task InitializeAsync()
    {
        // A fresh database file per test, so wallbox rows, firmware and OTA configuration never
        // leak between tests sharing the fixture.
        DatabaseSettings.DatabasePath = Path.Combine(_folder.Path, Guid.NewGuid().ToString("N") + ".db3");
        await new WallboxRepository().Init();
        await new FirmwareRepository().Init();
        var otaConfigurations = new OtaConfigurationRepository();
        await otaConfigurations.Init();
        await otaConfigurations.InsertAsync(new OtaConfiguration
        {
            LinuxProfiles = "",
            CommandCompatibilities = JsonHelper.Serialize(new[]
            {
                new CommandsCompatibilityDto
                {
                    // Matches the profile the serial maps to: "23DB070001" gives "DB07", as
                    // CommonHelpersTests checks.
                    DeviceProfileName = "DB07",
                    Commands = [],
                    Parameters = [new() { Parameter = DeviceParameter.DryContactConfig }, new() { Parameter = DeviceParameter.MaxRechargePower }]
                }
            })
        });

        // The Ble fixture is shared by the whole class, so a connection left by the previous test
        // is dropped first.
        await _wrapper.DisconnectAsync(Cts());
        // The simulated wallbox takes the serial before the connect searches for a device by that
        // serial.
        SimulatedWallbox.SerialNumber = Serial;
        Assert.Equal(ChargerServiceState.Success, (await _wrapper.ConnectAsync(ConnectBleRequest.FromSerialNumber(Serial, true), Cts().Token)).State);
    }

    /// <summary>
    /// The wrapper's timeout callbacks fail whichever call of that kind is pending when they fire,
    /// so no timeout of this test may outlive it.
    /// </summary>
    public Task DisposeAsync()
    {
        _timeouts.ForEach(t => t.Dispose());
        return Task.CompletedTask;
    }

    [Fact]
    public async Task AScanBySerialFindsAndConnectsTheWallbox()
    {
        // Starts disconnected again, with a stored row for the connect to fill in with the device
        // id.
        await _wrapper.DisconnectAsync(Cts());
        await new WallboxRepository().InsertAsync(new Wallbox { SerialNumber = Serial });

        var connected = await _wrapper.ConnectAsync(ConnectBleRequest.FromSerialNumber(Serial, true), Cts().Token);

        Assert.Equal(ChargerServiceState.Success, connected.State);
        Assert.True(_wrapper.IsConnectedTo(Serial) && SimulatedWallbox.Current.Connected);
        Assert.False(string.IsNullOrEmpty((await new WallboxRepository().GetFromSerialNumberAsync(Serial)).BleDeviceId));

        // No wallbox advertises this serial; the one-second scan timeout set in Ble keeps this
        // failure short.
        var missing = await _wrapper.ConnectAsync(ConnectBleRequest.FromSerialNumber("23DB079999", false), Cts().Token);

        Assert.Equal(ChargerServiceState.ConnectionFailure, missing.State);
    }

    [Fact]
    public async Task FirmwareVersionAndEvseStateAreRead()
    {
        (SimulatedWallbox.Current.Esp32, SimulatedWallbox.Current.Stm32) = ((3, 4, 5), (6, 7, 8));

        var firmware = await _wrapper.ReadFwVersionAsync(Cts());
        var evse = await _wrapper.GetEvseStateAsync(Cts());

        Assert.Equal((ChargerServiceState.FwVersionRead, "3.4.5", "6.7.8"),
                     (firmware.State, firmware.Result.WallboxAttribute.ESP32, firmware.Result.WallboxAttribute.StmVersion));
        // A fresh simulated wallbox reports a vehicle plugged in but not yet authorised.
        Assert.Equal((ChargerServiceState.EvseStateRead, EVSEState.EVConnectedWaitAuth), (evse.State, evse.Result.EvseState));
    }

    [Fact]
    public async Task AWrittenConfigurationIsReadBack()
    {
        var wallbox = NewWallbox(EVSEOperationgMode.SchuckoStandard);
        var attribute = wallbox.WallboxAttribute;
        (attribute.Autostart, attribute.Scheduling, attribute.Autoupdate, attribute.SCCLimit, attribute.DryContact) = (false, true, false, 16u, DryContactModes.OnOff);

        var written = await _wrapper.WriteConfigurationAsync(NetworkWallboxDto.Create(wallbox), Cts());
        var read = await _wrapper.ReadConfigurationAsync(Esp, Stm, Cts());

        Assert.Equal((ChargerServiceState.WriteConfigurationDone, ""), (written.State, written.ErrorMessage));
        Assert.Equal((ChargerServiceState.ReadConfigurationDone, ""), (read.State, read.ErrorMessage));
        var readBack = read.Result.Wallbox.WallboxAttribute;
        // The mode is not the one written: a configuration written in SchuckoStandard mode is
        // expected back as StandaloneStatic.
        Assert.Equal((false, true, false, 16u, EVSEOperationgMode.StandaloneStatic),
                     (readBack.Autostart, readBack.Scheduling, readBack.Autoupdate, readBack.SCCLimit, readBack.OperationgMode));
        // The dry contact is checked on the simulator's parameter, which the DB07 entry in the OTA
        // configuration allows.
        Assert.Equal((byte)DryContactModes.OnOff, SimulatedWallbox.Current.GetParameter((ushort)VelleVoEncoder.ParameterName.DryContactConfig));
    }

    [Theory]
    [InlineData(EVSEOperationgMode.MasterMode)]
    [InlineData(EVSEOperationgMode.SlaveMode)]
    [InlineData(EVSEOperationgMode.StandaloneDynamicMode)]
    [InlineData(EVSEOperationgMode.LocalMasterStaticMode)]
    public async Task AChangedOperatingModeIsReadBack(EVSEOperationgMode mode)
    {
        var written = await _wrapper.WriteChangeOperatingModeAsync(NetworkWallboxDto.Create(NewWallbox(mode)), Cts());
        var read = await _wrapper.ReadConfigurationAsync(Esp, Stm, Cts());

        Assert.Equal((ChargerServiceState.WriteSelectedOperatingModeDone, ""), (written.State, written.ErrorMessage));
        Assert.Equal((ChargerServiceState.ReadConfigurationDone, ""), (read.State, read.ErrorMessage));
        Assert.Equal(mode, read.Result.Wallbox.WallboxAttribute.OperationgMode);
    }

    [Fact]
    public async Task MaxRechargePowerIsWrittenAndRead()
    {
        var wallbox = NewWallbox(EVSEOperationgMode.SchuckoStandard);
        wallbox.WallboxAttribute.MaxRechargePower = 20;

        var written = await _wrapper.WriteParametersWithSettingsAsync(NetworkWallboxDto.Create(wallbox), ParametersSettings.MaxRechargePower, Cts());
        // This read answers only through the messenger, so Receive subscribes before the service
        // call is made.
        var read = await Receive<BleMessage<IntResultDto>>(BleMessages.MaxRechargePowerParameterRead,
                                                           () => _ble.Service.ReadParametersAsync(Esp, Stm, ParametersSettings.MaxRechargePower));

        Assert.Equal(ChargerServiceState.WriteHardwareDone, written.State);
        // The DTO's MaxRechargePower of 20 ends up in the MaxExternalChargingCurrent parameter.
        Assert.Equal(20u, SimulatedWallbox.Current.GetParameter((ushort)VelleVoEncoder.ParameterName.MaxExternalChargingCurrent));
        Assert.NotNull(read.Payload);
    }

    [Fact]
    public async Task AWrittenServerLinkIsReadBack()
    {
        var written = await _wrapper.WriteServerLink("mqtts://telemetry.example:8883", Cts());
        var read = await _wrapper.ReadServerLinkAsync(Cts());

        Assert.Equal(ChargerServiceState.ServerLinkWritten, written.State);
        Assert.Equal((ChargerServiceState.ServerLinkRead, "mqtts://telemetry.example:8883"), (read.State, read.Result));
    }

    [Fact]
    public async Task WrittenWifiCredentialsConnectTheWallbox()
    {
        var wallbox = NewWallbox(EVSEOperationgMode.SchuckoStandard);
        wallbox.WifiPassword = "secret-pass";
        (wallbox.WallboxAttribute.WifiEnabled, wallbox.WallboxAttribute.WifiSSID) = (true, "Garage-Net");

        var written = await _wrapper.WriteParametersWithSettingsAsync(NetworkWallboxDto.Create(wallbox), ParametersSettings.WiFi, Cts());
        var state = await _wrapper.GetWifiStateAsync(Cts());
        var scan = await _wrapper.ScanWifiAsync(Cts());

        Assert.Equal(ChargerServiceState.WriteHardwareDone, written.State);
        Assert.Equal((true, "Garage-Net", "secret-pass"), (SimulatedWallbox.Current.GetParameter(3), SimulatedWallbox.Current.GetParameter(4), SimulatedWallbox.Current.GetParameter(5)));
        Assert.Equal((ChargerServiceState.WifiStateRead, WifiState.Connected, "Garage-Net"), (state.State, state.Result.WifiState, state.Result.Ssid));
        Assert.Equal(ChargerServiceState.WifiScanRead, scan.State);
        Assert.Contains("Garage-Net", scan.Result.Select(n => n.Ssid));
        // The scan must list more than the network the wallbox joined.
        Assert.True(scan.Result.Count > 1);
    }

    [Fact]
    public async Task WrittenDayAccessTimeSlotsAreReadBack()
    {
        var wallbox = NewWallbox(EVSEOperationgMode.SchuckoStandard);
        wallbox.WallboxAttribute.Schedules =
        [
            new ScheduleDto { Day = DayOfWeek.Monday, Start1 = new(8, 0, 0), End1 = new(12, 30, 0), Start2 = new(14, 0, 0), End2 = new(18, 0, 0) }
        ];

        var written = await _wrapper.WriteDayAccessTimeSlotsAsync(wallbox, Cts());
        var monday = await ReadDaySlots(DayOfWeek.Monday);
        var tuesday = await ReadDaySlots(DayOfWeek.Tuesday);

        Assert.Equal(ChargerServiceState.DayAccessTimeslotsConfigWrited, written.State);
        Assert.Equal(7, SimulatedWallbox.Current.Requests.Count(r => r == 0x10F0));
        // Each slot reads as start hour, start minute, stop hour, stop minute: 08:00 to 12:30
        // gives (8, 0, 12, 30).
        Assert.Equal([(8u, 0u, 12u, 30u), (14u, 0u, 18u, 0u)], monday);
        // A day with no schedule reads back with no slots.
        Assert.Empty(tuesday);
    }

    [Fact]
    public async Task PlayAndStopAreFollowedByTheEvseState()
    {
        var play = await _wrapper.PlayAsync(User, false, 42, Cts());
        var charging = await _wrapper.GetEvseStateAsync(Cts());
        var session = await _wrapper.GetLastChargeSessionAsync(User, Cts());
        var stop = await _wrapper.StopAsync(User, false, 42, Cts());
        var stopped = await _wrapper.GetEvseStateAsync(Cts());

        Assert.Equal(ChargerServiceState.StateOfPlayControlPilotWritten, play.State);
        Assert.Equal(EVSEState.Charging, charging.Result.EvseState);
        Assert.Equal(ChargerServiceState.ChargeSessionReaded, session.State);
        // A running session reports some instant power.
        Assert.True(session.Result.InstantPowerAsWatt > 0);
        Assert.Equal(ChargerServiceState.StateOfControlPilotWritten, stop.State);
        // After a stop, the vehicle stays plugged in and authorised rather than returning to
        // waiting for authorisation.
        Assert.Equal(EVSEState.EVConnectedAuthorized, stopped.Result.EvseState);
    }

    /// <summary>
    /// The power management page polls with a timeout it never disposes: the first read's timeout
    /// runs out while the second read waits for its reply.
    /// </summary>
    [Fact]
    public async Task CtInfoReadTwiceWithThePagesTimeoutGivesTwoReadings()
    {
        var firstTimeout = new CancellationTokenSource(BleServiceWrapperConsts.DefaultCancellationTokenTimeout);
        // Kept for DisposeAsync, although the page never disposes it.
        _timeouts.Add(firstTimeout);
        var first = await _wrapper.ReadCtBoxInfoAsync(firstTimeout);
        var pending = _wrapper.ReadCtBoxInfoAsync(Cts());
        // Cancelling now makes the first read's timeout fire exactly while the second read waits
        // for its reply.
        firstTimeout.Cancel();
        var second = await pending;

        Assert.Equal((ChargerServiceState.CtBoxInfoRead, 1800), (first.State, first.Result.SupplyGridInstantCurrentL1));
        Assert.Equal((ChargerServiceState.CtBoxInfoRead, 1800), (second.State, second.Result.SupplyGridInstantCurrentL1));
    }

    [Fact]
    public async Task AnOtaTransferDeliversBothImages()
    {
        var profile = new DeviceProfileDto { Id = "profile-db07", Name = "DB07" };
        // Different lengths and seeds give two distinct images, so swapped target files would fail
        // the comparison.
        var (stm, esp) = (Image(1500, 1), Image(2600, 2));
        var firmwares = new FirmwareRepository();
        await firmwares.InsertAsync(new Firmware { Title = "DB07_STM", ProfileType = profile.Id, VersionNumber = "1.3.0", Bytes = stm });
        await firmwares.InsertAsync(new Firmware { Title = "DB07_ESP", ProfileType = profile.Id, VersionNumber = "1.3.0", Bytes = esp });
        // The OTA starts from a message handled by BleService, not from a wrapper call.
        var update = BleMessage<UpdateOtaDto>.Create(GetType(), UpdateOtaDto.Create(Serial, profile, "1.3.0", "1.3.0"), BleMessages.DeviceOta);

        // Receive also ends on an Error message, which then shows in the description checked
        // below.
        var end = await Receive<BleMessage>(BleMessages.OTASuccessful, () =>
        {
            _ble.Sender.SendMessage(this, update);
            return Task.CompletedTask;
        });

        Assert.Equal((BleMessages.OTASuccessful, null), (end.Message, end.ErrorMessageDescription));
        Assert.Equal(stm, SimulatedWallbox.Current.OtaFiles["STM32.sfb"]);
        Assert.Equal(esp, SimulatedWallbox.Current.OtaFiles["ESP32.bin"]);
    }

    /// <summary>
    /// A generic error completes every call waiting at that moment, so each refusal that ends as one
    /// is followed only by calls the wrapper checks before it (or by none).
    /// </summary>
    [Fact]
    public async Task RefusalsOfTheWallboxReachTheCallerAsTheirErrors()
    {
        var noSession = await _wrapper.GetLastChargeSessionAsync(User, Cts());
        // An empty user id is refused before anything reaches the wallbox, so the error from the
        // previous call cannot complete it.
        var noUser = await _wrapper.UnlockWithUserAsync("", Cts());
        // The Play starts a session, so the next unlock is refused because of it.
        await _wrapper.PlayAsync(User, false, 42, Cts());
        var charging = await _wrapper.UnlockWithUserAsync(User, Cts());
        await _wrapper.StopAsync(User, false, 42, Cts());
        // The second Stop finds no session; no call follows, so its generic error completes
        // nothing else.
        var notCharging = await _wrapper.StopAsync(User, false, 42, Cts());

        Assert.Equal(ChargerServiceState.Error, noSession.State);
        Assert.Contains("no chargng sessions ongoing", noSession.ErrorMessage);
        Assert.Equal((ChargerServiceState.UnlockError, nameof(BleDescriptions.BleErrorWrongUserID)), (noUser.State, noUser.ErrorMessage));
        Assert.Equal(ChargerServiceState.UnlockError, charging.State);
        Assert.Contains("charging session is ongoing", charging.ErrorMessage);
        Assert.Equal(ChargerServiceState.Error, notCharging.State);
    }

    private CancellationTokenSource Cts()
    {
        // Five seconds per call; registered so the token is disposed before it can fire in a later
        // test.
        var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
        _timeouts.Add(timeout);
        return timeout;
    }

    private static WallboxDto NewWallbox(EVSEOperationgMode mode)
    {
        var wallbox = new WallboxDto(Serial, null, mode);
        (wallbox.WallboxAttribute.ESP32, wallbox.WallboxAttribute.StmVersion) = (Esp, Stm);
        return wallbox;
    }

    private static byte[] Image(int length, int seed)
    {
        var bytes = new byte[length];
        new Random(seed).NextBytes(bytes);
        return bytes;
    }

    private async Task<(uint, uint, uint, uint)[]> ReadDaySlots(DayOfWeek day)
    {
        var read = await Receive<BleMessage<DayAccessTimeSlotsConfigByDayDto>>(BleMessages.AccessTimeSlotsRead, () => _ble.Service.ReadDayAccessTimeSlotsAsync(day));
        return read.Payload.AccessTimesSlotsConfig.Select(s => (s.StartHours, s.StartMinutes, s.StopHours, s.StopMinutes)).ToArray();
    }

    /// <summary>
    /// Runs send and returns the first message of that type carrying the given name, or an error.
    /// </summary>
    private async Task<T> Receive<T>(BleMessages message, Func<Task> send) where T : BleMessage
    {
        // Continuations run asynchronously, so the awaiting test does not resume inside the
        // messenger's callback.
        var received = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        // A fresh recipient per call, since the toolkit messenger throws when one recipient
        // registers the same message type twice. It is used again in the finally block, so it
        // stays referenced while the weak messenger holds it.
        var subscriber = new object();
        _ble.Sender.Subscribe<T>(subscriber, m =>
        {
            // An Error also completes the wait, so a failure returns at once instead of after the
            // ten seconds; TrySetResult ignores later messages.
            if (m.Message == message || m.Message == BleMessages.Error) received.TrySetResult(m);
        });
        try
        {
            await send();
            // Throws TimeoutException when neither message arrives within ten seconds.
            return await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }
        finally
        {
            // Unsubscribes even after a timeout, so no handler from this call sees later messages.
            _ble.Sender.Unsubscribe<T>(subscriber);
        }
    }

    /// <summary>
    /// One BLE stack for the class: BleService subscribes to the shared adapter for good.
    /// </summary>
    public sealed class Ble
    {
        public Ble()
        {
            // Offline, so the OTA configuration comes from the local database.
            var connection = new ConnectionService(Sender, new NoInternet());
            var otaConfiguration = new OtaConfigurationService(connection, new OtaConfigurationRepository(), null, AutoMapperConfig.BuildMapper());
            var compatibility = new WallboxCommandsCompatibilityService(connection, otaConfiguration, null, null);
            Service = new BleService(Sender, new WallboxRepository(), new FirmwareRepository(), new BLEMessageValidatorsService(),
                                     new Events<BluetoothStateChangedArgs>(), new MainThread(), otaConfiguration, new Events<EventArgs>(),
                                     new BleParametersService(compatibility), compatibility, NullLoggerFactory.Instance, NullLogger<BleService>.Instance);
            // The same synchronised wrapper the app registers, around a wrapper over this service.
            Wrapper = new SyncronizedBleServiceWrapper(new BleServiceWrapper(Sender, Service), new TaskSynchronizer(NullLogger<TaskSynchronizer>.Instance));
            // A scan for a wallbox that is not there ends after a second instead of five.
            CrossBluetoothLE.Current.Adapter.ScanTimeout = 1000;
        }

        /// <summary>
        /// Property initialisers run before the constructor body, so Sender already exists when the
        /// services are built.
        /// </summary>
        public Messenger Sender { get; } = new();

        public BleService Service { get; }

        public IBleServiceWrapper Wrapper { get; }
    }

    /// <summary>
    /// The app's message sender, over the toolkit messenger.
    /// </summary>
    public sealed class Messenger : ISendMessages
    {
        /// <summary>
        /// An own instance rather than the shared default, so only this stack's subscribers receive
        /// its messages.
        /// </summary>
        private readonly WeakReferenceMessenger _messenger = new();

        public void SendMessage<T>(object sender, T message) where T : GenericMessage => _messenger.Send(message);

        public void Subscribe<T>(object subscriber, Action<T> callback) where T : GenericMessage =>
            _messenger.Register<T>(subscriber, (_, m) => callback(m));

        public void Unsubscribe<T>(object subscriber) where T : GenericMessage => _messenger.Unregister<T>(subscriber);
    }

    private sealed class NoInternet : IConnectivity
    {
        /// <summary>
        /// Always offline, so the OTA configuration service falls back to the local database.
        /// </summary>
        public NetworkAccess NetworkAccess => NetworkAccess.None;
    }

    /// <summary>
    /// No UI thread here: the work runs where it is called.
    /// </summary>
    private sealed class MainThread : IMainThread
    {
        public Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) => funcTask();

        public Task InvokeOnMainThreadAsync(Func<Task> funcTask) => funcTask();

        public void InvokeOnMainThread(Action action) => action();
    }

    /// <summary>
    /// Handlers by event name.
    /// </summary>
    private sealed class Events<T> : IWeakEventManager, IWeakEventManager<T> where T : EventArgs
    {
        /// <summary>
        /// Handlers are held strongly, keyed by event name; an empty name is a key like any other.
        /// </summary>
        private readonly Dictionary<string, Delegate> _handlers = new();

        public void AddEventHandler(EventHandler handler, string eventName = "") => Change(eventName, h => Delegate.Combine(h, handler));

        public void AddEventHandler(EventHandler<T> handler, string eventName = "") => Change(eventName, h => Delegate.Combine(h, handler));

        public void RemoveEventHandler(EventHandler handler, string eventName = "") => Change(eventName, h => Delegate.Remove(h, handler));

        public void RemoveEventHandler(EventHandler<T> handler, string eventName = "") => Change(eventName, h => Delegate.Remove(h, handler));

        /// <summary>
        /// Handlers of the other delegate type stored under the same name make the cast give null,
        /// so nothing is raised.
        /// </summary>
        public void RaiseEvent(object sender, string eventName = "") => (Get(eventName) as EventHandler)?.Invoke(sender, EventArgs.Empty);

        public void RaiseEvent(object sender, T eventData, string eventName = "") => (Get(eventName) as EventHandler<T>)?.Invoke(sender, eventData);

        private void Change(string eventName, Func<Delegate, Delegate> change)
        {
            // A missing name gives null; Combine with null returns the handler, and removing the
            // last one stores null, which raising skips.
            lock (_handlers) _handlers[eventName] = change(_handlers.GetValueOrDefault(eventName));
        }

        private Delegate Get(string eventName)
        {
            lock (_handlers) return _handlers.GetValueOrDefault(eventName);
        }
    }
}
