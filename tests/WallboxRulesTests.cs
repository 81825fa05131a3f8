/*
 * Tests the rules behind the wallbox page by calling the app's own classes directly, with no UI.
 * These cover power to current conversion, schedule and OCPP validation, percentage formatting,
 * remote answer classification, chart trimming and filter copying. The toggle-eco tests build the
 * chain from ToggleEcoFactory with CallRecorder proxies in place of the Bluetooth and network
 * services. They register replies by method name, then inspect the recorded calls to check which
 * device write happened and whether the backend update followed. The Wallbox and NetworkWallbox
 * helpers supply minimal DTOs with only the fields these rules read.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using Microsoft.Extensions.Logging.Abstractions;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.Features.TelemetryChart;
using prilalin.lorremex.Features.Wallbox;
using prilalin.lorremex.Features.Wallbox.Block;
using prilalin.lorremex.Features.Wallbox.Configuration;
using prilalin.lorremex.Features.Wallbox.Details.ContentViews;
using prilalin.lorremex.Features.Wallbox.Details.ContentViews.DashboardInnerContentViews;
using prilalin.lorremex.Features.Wallbox.Details.ToggleEcoChainOfResponsability;
using prilalin.lorremex.services.Services;
using Xunit;
using static prilalin.lorremex.common.Dtos.UpdateEvseRechargeModalityDto;

namespace prilalin.lorremex.Tests;

/// <summary>
/// The rules behind the wallbox page's jobs (max recharge power, access schedule, OCPP
/// configuration, firmware update, configuration through the backend, recharge chart, charging
/// mode), through the app's own classes.
/// </summary>
public class WallboxRulesTests
{
    [Theory]
    [InlineData(7.4, false, 32)]
    [InlineData(1.5, false, 6)]
    [InlineData(2.3, false, 10)]
    [InlineData(11.0, true, 15)]
    [InlineData(22.0, true, 31)]
    public void MaxRechargePowerGoesFromKilowattsToAmps(double kilowatts, bool isThreePhase, int amps)
    {
        // The cases pin both ends of the single-phase range: 1.5 kW gives 6 A and 7.4 kW gives 32
        // A. These are the bounds the picker test below accepts.
        Assert.Equal(amps, MaxRechargePowerButtonViewModel.ToMaxRechargeCurrent(kilowatts, isThreePhase));
    }

    /// <summary>
    /// The dashboard's Start over Bluetooth is a manual start: refused in OCPP mode, under
    /// autostart, and with scheduling outside every schedule; allowed with no session yet.
    /// </summary>
    [Fact]
    public async Task AManualStartOverBluetoothFollowsOcppAutostartAndScheduling()
    {
        // All four dependencies are null, so these checks must complete without reaching them.
        var compatibility = new WallboxCommandsCompatibilityService(null, null, null, null);
        // An empty compatibility list keeps the firmware-compatibility part out of the result.
        var ota = new OtaConfigurationDto { CommandCompatibilities = [] };
        Task<bool> CanStart(WallboxAttributeDto attribute) => compatibility.CanExecuteBleCommand(Sockets.Primary,
            new WallboxDto { WallboxAttribute = attribute }, DeviceCommand.StartCharging, 0, ota);

        Assert.True(await CanStart(new WallboxAttributeDto()));
        Assert.False(await CanStart(new WallboxAttributeDto { IsOcppMode = true }));
        Assert.False(await CanStart(new WallboxAttributeDto { Autostart = true }));
        // Scheduling with no schedules leaves no time window in which a start is allowed.
        Assert.False(await CanStart(new WallboxAttributeDto { Scheduling = true, Schedules = [] }));
    }

    /// <summary>
    /// The picker offers 1.5–7.4 kW (single phase) and 4.5–22 kW (three phase) in 0.2 steps, added
    /// up as doubles: every step is a current the wallbox takes, and more power never gives less.
    /// </summary>
    [Theory]
    [InlineData(false, 1.5, 7.4)]
    [InlineData(true, 4.5, 22.0)]
    public void EveryPickerStepGivesAnAcceptedCurrent(bool isThreePhase, double from, double to)
    {
        // Starting at 0 lets the first step pass the never-decreasing check.
        var previous = 0;
        // The sum carries double rounding drift, as the real picker does. If the drift carries it
        // just past `to`, the last step is not tested.
        for (var power = from; power <= to; power += 0.2)
        {
            var amps = MaxRechargePowerButtonViewModel.ToMaxRechargeCurrent(power, isThreePhase);
            // Every current must lie between 6 A and 32 A.
            Assert.InRange(amps, 6, 32);
            Assert.True(amps >= previous, $"{power} kW gave {amps} A after {previous} A");
            previous = amps;
        }
    }

    [Fact]
    public void ScheduledAccessWithoutTimeSlotsIsRefused()
    {
        Assert.False(Wallbox(scheduling: true).SchedulesFullyConfigured());
        // A day with no start or end time counts as no slot.
        Assert.False(Wallbox(scheduling: true, new ScheduleDto { Day = DayOfWeek.Monday }).SchedulesFullyConfigured());
    }

    [Fact]
    public void ScheduledAccessWithATimeSlotIsAccepted()
    {
        // One day with Start1 and End1 set is enough.
        var slot = new ScheduleDto { Day = DayOfWeek.Tuesday, Start1 = TimeSpan.FromHours(8), End1 = TimeSpan.FromHours(10) };

        Assert.True(Wallbox(scheduling: true, slot).SchedulesFullyConfigured());
    }

    [Fact]
    public void FreeAndLockedAccessNeedNoTimeSlot()
    {
        // Without scheduling, no slots are needed even though the list is empty.
        Assert.True(Wallbox(scheduling: false).SchedulesFullyConfigured());
    }

    /// <summary>
    /// A second range of a day must not start inside the first (08:00–10:00, ends included) nor
    /// reach into it from before.
    /// </summary>
    [Theory]
    [InlineData("10:00", "11:00", false)]
    [InlineData("06:00", "08:00", false)]
    [InlineData("09:00", "09:30", false)]
    [InlineData("06:00", "12:00", false)]
    [InlineData("06:00", "07:59", true)]
    [InlineData("10:01", "12:00", true)]
    public void ASecondRangeMayNotOverlapTheFirst(string start, string end, bool accepted)
    {
        // The first range is 08:00–10:00. 10:00–11:00 and 06:00–08:00 touch its ends and are
        // refused, while 07:59 and 10:01 clear it by a minute.
        Assert.Equal(accepted, SchedulePopupViewModel.VerifyRangesTimeOverlapping(
            TimeSpan.FromHours(8), TimeSpan.FromHours(10), TimeSpan.Parse(start), TimeSpan.Parse(end)));
    }

    [Fact]
    public void OcppNeedsProviderServerAndId()
    {
        // An empty CpoDto counts as a chosen provider; only null stands for none.
        var cpo = new CpoDto();

        Assert.True(ConfigurationOcppPageViewModel.IsOcppConfigurationComplete(cpo, "wss://ocpp.example.com", "CP-1"));
        Assert.False(ConfigurationOcppPageViewModel.IsOcppConfigurationComplete(null, "wss://ocpp.example.com", "CP-1"));
        // A URL of spaces only is treated as blank.
        Assert.False(ConfigurationOcppPageViewModel.IsOcppConfigurationComplete(cpo, "  ", "CP-1"));
        Assert.False(ConfigurationOcppPageViewModel.IsOcppConfigurationComplete(cpo, "wss://ocpp.example.com", ""));
    }

    [Theory]
    [InlineData(32000u, false, 7.4)]
    [InlineData(16000u, true, 11.0)]
    [InlineData(6500u, false, 1.5)]
    public void SccLimitIsShownAsPower(uint milliamperes, bool isThreePhase, double kilowatts)
    {
        // The extensions take milliamperes as uint and return decimal kilowatts. For example,
        // 32000 mA on one phase shows as 7.4 and 16000 mA on three phases shows as 11.0.
        var shown = isThreePhase ? milliamperes.ToThreephaseKWatt() : milliamperes.ToMonophaseKWatt();

        Assert.Equal((decimal)kilowatts, shown);
    }

    [Theory]
    [InlineData(0.0, "0 %")]
    [InlineData(0.125, "13 %")]
    [InlineData(1.0, "100 %")]
    [InlineData(1.5, "100 %")]
    public void FirmwareTransferShowsWholePercentages(double transferred, string shown)
    {
        // The input is a fraction. 0.125 rounds up to 13 %, and anything above 1 is capped at 100
        // %.
        Assert.Equal(shown, WallboxUpdatePageViewModel.FormatPercentage(transferred));
    }

    [Theory]
    [InlineData(ChargerServiceState.SccLimitChanged, true)]
    [InlineData(ChargerServiceState.SetSchedulingScheduled, true)]
    [InlineData(ChargerServiceState.InvalidSchedule, false)]
    [InlineData(ChargerServiceState.UnknownServiceError, false)]
    public void RemoteConfigurationCommandsAreAcceptedByTheirAnswer(ChargerServiceState answer, bool accepted)
    {
        // Only the two success states of a remote command are accepted; the invalid-schedule and
        // unknown-error answers are not.
        Assert.Equal(accepted, SuccessPageViewModel.IsRemoteCommandAccepted(answer));
    }

    /// <summary>
    /// The chart starts at the first reading that delivered energy and ends at the last one; a
    /// pause in between stays.
    /// </summary>
    [Fact]
    public void SessionChartDropsIdleReadingsAtBothEnds()
    {
        var start = new DateTime(2024, 3, 1, 20, 0, 0, DateTimeKind.Utc);
        // The energies 0, 5, 200, 0, 300, 8, 0 are spaced 15 minutes apart. The low 0 and 5 at the
        // start and 8 and 0 at the end are dropped, while the 0 between 200 and 300 stays.
        var readings = new[] { 0m, 5m, 200m, 0m, 300m, 8m, 0m }
            .Select((energy, i) => new ChargeSessionDto { StartTime = start.AddMinutes(15 * i), DeliveredEnergyAsWattHour = energy })
            .ToList();

        var trimmed = readings.TrimByTolerance().Select(x => x.DeliveredEnergyAsWattHour).ToList();

        Assert.Equal(new[] { 200m, 0m, 300m }, trimmed);
        // The first two readings, 0 and 5, are all below the tolerance, so nothing remains.
        Assert.Empty(readings.Take(2).TrimByTolerance());
    }

    [Fact]
    public void FilterCopyIsIndependentOfTheOriginal()
    {
        var filters = new ChargesTransactionFilters
        {
            Start = new DateTime(2024, 1, 1),
            End = new DateTime(2024, 1, 31),
            SelectableTransactionUserDataSource = new ObservableCollection<SelectableTransactionUserDto>
            {
                new() { FullName = "Ada Rossi", Email = "ada@example.com" }
            },
        };

        var copy = filters.DeepCopy();
        // Only the copy's user entry is changed; the original must keep IsSelected false, which
        // shows the entries are not shared.
        copy.SelectableTransactionUserDataSource[0].IsSelected = true;

        Assert.Equal(filters.Start, copy.Start);
        Assert.Equal(filters.End, copy.End);
        Assert.Equal("ada@example.com", copy.SelectableTransactionUserDataSource[0].Email);
        Assert.False(filters.SelectableTransactionUserDataSource[0].IsSelected);
    }

    [Fact]
    public async Task SelfConsumptionPutsTheWallboxInItsModeThenTellsTheBackend()
    {
        var (ble, bleCalls) = CallRecorder.Create<IBleServiceWrapper>();
        var (network, networkCalls) = CallRecorder.Create<INetworkService>();
        // A write that reports WriteConfigurationDone lets the chain go on to the backend.
        bleCalls.Replies[nameof(IBleServiceWrapper.WriteConfigurationAsync)] = _ =>
            Task.FromResult(new BleServiceResult<string> { State = ChargerServiceState.WriteConfigurationDone });
        var netWb = NetworkWallbox(EcoModeType.SelfConsumption);

        var state = await ToggleEcoFactory.GetChain(network, ble, NullLogger.Instance)
            .HandleRequest(netWb, EvseRechargeModality.SelfConsumption);

        Assert.Equal(ChargerToggleEcoModeState.Success, state);
        // On success the chain also updates the operating mode on the wallbox object it was given.
        Assert.Equal(EVSEOperationgMode.SelfConsumptionMode, netWb.Wallbox.WallboxAttribute.OperationgMode);
        // Exactly one backend update is expected, and its second argument carries the new
        // modality.
        var update = Assert.Single(networkCalls.Calls, x => x.Name == nameof(INetworkService.UpdateEvseRechargeModality));
        Assert.Equal(EvseRechargeModality.SelfConsumption, ((UpdateEvseRechargeModalityDto)update.Args[1]).NewRechargeModality);
    }

    [Fact]
    public async Task ARefusedWriteLeavesTheBackendUntouched()
    {
        var (ble, bleCalls) = CallRecorder.Create<IBleServiceWrapper>();
        var (network, networkCalls) = CallRecorder.Create<INetworkService>();
        // An Error state from the device write must stop the chain before the backend.
        bleCalls.Replies[nameof(IBleServiceWrapper.WriteConfigurationAsync)] = _ =>
            Task.FromResult(new BleServiceResult<string> { State = ChargerServiceState.Error, ErrorMessage = "refused" });

        var state = await ToggleEcoFactory.GetChain(network, ble, NullLogger.Instance)
            .HandleRequest(NetworkWallbox(EcoModeType.SelfConsumption), EvseRechargeModality.SelfConsumption);

        Assert.Equal(ChargerToggleEcoModeState.ChargerWriteConfigurationError, state);
        Assert.DoesNotContain(networkCalls.Calls, x => x.Name == nameof(INetworkService.UpdateEvseRechargeModality));
    }

    [Fact]
    public async Task ScheduledChargingHandsTheWallboxToTheTimeSlots()
    {
        var (ble, bleCalls) = CallRecorder.Create<IBleServiceWrapper>();
        var (network, networkCalls) = CallRecorder.Create<INetworkService>();
        // Scheduled charging goes through the externally-managed-mode write, not a configuration
        // write.
        bleCalls.Replies[nameof(IBleServiceWrapper.WriteExternallyManagedMode)] = _ =>
            Task.FromResult(new BleServiceResult { State = ChargerServiceState.WriteExternallyManagedModeDone });

        var state = await ToggleEcoFactory.GetChain(network, ble, NullLogger.Instance)
            .HandleRequest(NetworkWallbox(EcoModeType.ScheduledCharging), EvseRechargeModality.Scheduling);

        Assert.Equal(ChargerToggleEcoModeState.Success, state);
        var write = Assert.Single(bleCalls.Calls, x => x.Name == nameof(IBleServiceWrapper.WriteExternallyManagedMode));
        // The mode written is the first argument of the recorded call.
        Assert.Equal(ExternallyManagedMode.ScheduledCharging, write.Args[0]);
        Assert.Contains(networkCalls.Calls, x => x.Name == nameof(INetworkService.UpdateEvseRechargeModality));
    }

    /// <summary>
    /// Standard charging on a network without an eco setting needs no device write.
    /// </summary>
    [Fact]
    public async Task StandardChargingWithoutEcoSettingIsOnlyRecorded()
    {
        // No replies are registered, so any call would get the recorder's default answer.
        var (ble, bleCalls) = CallRecorder.Create<IBleServiceWrapper>();
        var (network, networkCalls) = CallRecorder.Create<INetworkService>();

        var state = await ToggleEcoFactory.GetChain(network, ble, NullLogger.Instance)
            .HandleRequest(NetworkWallbox(EcoModeType.Nothing), EvseRechargeModality.Standard);

        Assert.Equal(ChargerToggleEcoModeState.Success, state);
        // Not a single Bluetooth call may be made.
        Assert.Empty(bleCalls.Calls);
        Assert.Contains(networkCalls.Calls, x => x.Name == nameof(INetworkService.UpdateEvseRechargeModality));
    }

    /// <summary>
    /// Every wallbox gets the same serial, and Schedules holds exactly the given slots, empty when
    /// none are passed.
    /// </summary>
    private static WallboxDto Wallbox(bool scheduling, params ScheduleDto[] schedules) => new()
    {
        SerialNumber = "SN-0001",
        WallboxAttribute = new WallboxAttributeDto { Scheduling = scheduling, Schedules = schedules.ToList() },
    };

    /// <summary>
    /// The network is MasterSlave, with the eco type under test and a wallbox without scheduling.
    /// </summary>
    private static NetworkWallboxDto NetworkWallbox(EcoModeType ecoModeType) => new(
        new NetworkDto
        {
            Uid = "network-1",
            NetworkAttributeDto = new NetworkAttributeDto { EcoModeType = ecoModeType, NetworkType = NetworkType.MasterSlave },
        },
        Wallbox(scheduling: false));

    /// <summary>
    /// Stands for a service interface in these tests: records each call and answers it with the
    /// reply registered under the method's name, or with a completed task or default value.
    /// </summary>
    public class CallRecorder : DispatchProxy
    {
        /// <summary>
        /// Each call is recorded in order, with the method name and the arguments it received.
        /// </summary>
        public List<(string Name, object[] Args)> Calls { get; } = new();

        /// <summary>
        /// Replies are keyed by method name alone, so overloads of one name share a reply.
        /// </summary>
        public Dictionary<string, Func<object[], object>> Replies { get; } = new();

        /// <summary>
        /// DispatchProxy.Create returns an object that implements T and derives from CallRecorder,
        /// so the same instance serves as both fake and recorder.
        /// </summary>
        public static (T Fake, CallRecorder Recorder) Create<T>() where T : class
        {
            var fake = DispatchProxy.Create<T, CallRecorder>();
            return (fake, (CallRecorder)(object)fake);
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            // The call is recorded before any reply runs, so it is logged even if the reply
            // throws.
            Calls.Add((targetMethod.Name, args));
            if (Replies.TryGetValue(targetMethod.Name, out var reply))
            {
                return reply(args);
            }

            var returnType = targetMethod.ReturnType;
            // A method that returns a plain Task gets a completed one.
            if (returnType == typeof(Task))
            {
                return Task.CompletedTask;
            }

            // For Task<T>, FromResult is called through reflection, because T is only known at run
            // time. Value types get a new instance and reference types get null; for example,
            // Task<bool> completes with false.
            if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
            {
                var resultType = returnType.GetGenericArguments()[0];
                var result = resultType.IsValueType ? Activator.CreateInstance(resultType) : null;
                return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(resultType).Invoke(null, [result]);
            }

            // Other value types get their default; void and reference types get null.
            return returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
        }
    }
}
