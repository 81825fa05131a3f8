/*
 * Runs a Bluetooth network diagnostic for one wallbox. On navigation it stores the wallbox and
 * scenario, connects if needed, then queries LAN1, LAN2 and the WAN device matching the scenario
 * in turn. Results feed observable properties whose validity flags the view binds to. If this view
 * model opened the connection, leaving the page closes it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using prilalin.lorremex.BLE;
using prilalin.lorremex.BLE.ConnectionWrapper;

using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;

using prilalin.lorremex.Dto;
using prilalin.lorremex.repositories;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox.Wizard.Diagnostic
{
    public partial class UrbanDiagnosticPageViewModel : BaseViewModel
    {
        private readonly IBleServiceWrapper _bleServiceWrapper;
        private readonly IWallboxRepository _wallboxRepository;
        private readonly IBleService _bleService;

        /// <summary>
        /// Each validity flag depends on this value, so changing it re-raises all three.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Lan1IsValid))]
        [NotifyPropertyChangedFor(nameof(Lan2IsValid))]
        [NotifyPropertyChangedFor(nameof(ScenarioConnectionCheckIsValid))]
        private ConnectivityTypeForScenario _connectivityTypeForScenario;

        public bool Lan1IsValid => Lan1.IsStateValidFor(ConnectivityTypeForScenario, NetworkDeviceId.Lan1);
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Lan1IsValid))]
        private NetworkDeviceStateDto _lan1;

        public bool Lan2IsValid => Lan2.IsStateValidFor(ConnectivityTypeForScenario, NetworkDeviceId.Lan2);
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Lan2IsValid))]
        private NetworkDeviceStateDto _lan2;

        /// <summary>
        /// The Unknown test short-circuits first, so GetNetworkDeviceIdFromScenario, which throws
        /// for Unknown, is never reached from this getter in that case.
        /// </summary>
        public bool ScenarioConnectionCheckIsValid => ConnectivityTypeForScenario!= ConnectivityTypeForScenario.Unknown && ScenarioConnectionCheck.IsStateValidFor(ConnectivityTypeForScenario, GetNetworkDeviceIdFromScenario());
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ScenarioConnectionCheckIsValid))]
        private NetworkDeviceStateDto _scenarioConnectionCheck;

        [ObservableProperty]
        private bool _isTaskRunning;
        /// <summary>
        /// Set only when this view model opened the connection itself, so Disappearing leaves a
        /// connection opened elsewhere untouched.
        /// </summary>
        private bool _shouldDisconnect = false;
        /// <summary>
        /// Assigned in OnNavigatedTo; the check reads its SerialNumber, so it must not run before
        /// navigation.
        /// </summary>
        private IWallboxDto _wallboxDto;

        public UrbanDiagnosticPageViewModel(IBleServiceWrapper bleServiceWrapper, ISendMessages sender, IConnectionService connectionService, 
            IWallboxRepository wallboxRepository, IBleService bleService)
            : base(sender, connectionService)
        {
            _bleServiceWrapper = bleServiceWrapper;
            _wallboxRepository = wallboxRepository;
            _bleService = bleService;
        }

        /// <summary>
        /// With concurrent executions disallowed, the generated command cannot run again while a
        /// check is still running, so BLE queries never overlap.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task StartNetworkConnectivityCheckAsync()
        {
            try
            {
                IsTaskRunning = true;
                // Clears previous results so the view shows nothing stale while the new check
                // runs.
                ScenarioConnectionCheck = Lan1 = Lan2 = null;

                if (!_bleServiceWrapper.IsConnectedTo(_wallboxDto.SerialNumber))
                {
                    var result = await ConnectToDevice(_bleServiceWrapper, await CreateConnectionRequest(_wallboxRepository, _wallboxDto.SerialNumber));

                    // A missing or failed connection result is turned into an exception so the
                    // catch block fills in empty states.
                    if (result == null || result.HasErrors)
                    {
                        throw new Exception();
                    }

                    _shouldDisconnect = true;
                }

                await Task.Delay(500);
                // One token covers all three queries, so the timeout bounds the whole sequence
                // rather than each request.
                using var cts = new CancellationTokenSource(BleServiceWrapperConsts.MediumCancellationTokenTimeout);

                var lan1Check = await _bleServiceWrapper.GetNetworkDeviceStateAsync(NetworkDeviceId.Lan1, cts);
                // A null result becomes a default-constructed state, so the property is non-null
                // once this step completes.
                Lan1 = lan1Check.Result ?? new();

                await Task.Delay(500);
                var lan2Check = await _bleServiceWrapper.GetNetworkDeviceStateAsync(NetworkDeviceId.Lan2, cts);
                Lan2 = lan2Check.Result ?? new();

                await Task.Delay(500);
                var scenarioConnectionCheck = await _bleServiceWrapper.GetNetworkDeviceStateAsync(GetNetworkDeviceIdFromScenario(), cts);
                ScenarioConnectionCheck = scenarioConnectionCheck.Result ?? new();
            }
            catch (Exception)
            {
                // Any exception, including a failed connection, leaves all three properties as
                // fresh default states rather than null.
                ScenarioConnectionCheck = Lan1 = Lan2 = new();
            }
            finally
            {
                IsTaskRunning = false;
            }

            return;
        }

        protected override async Task Disappearing()
        {
            // Disconnects only if this view model connected and the service still reports a
            // connected device serial number.
            if (_shouldDisconnect && !string.IsNullOrEmpty(_bleService.GetConnectedDeviceSerialNumber()))
            {
                using var cts = new CancellationTokenSource(BleServiceWrapperConsts.DefaultCancellationTokenTimeout);
                await _bleServiceWrapper.DisconnectAsync(cts);
            }
        }

        public override async Task OnNavigatedTo(object parameters)
        {
            // Parameters must be an UrbanDiagnosticsPageDto; any other type makes the cast throw.
            var navigationDto = (UrbanDiagnosticsPageDto)parameters;
            _wallboxDto = navigationDto.WallboxDto;
            ConnectivityTypeForScenario = navigationDto.Scenario;

            // The scenario is assigned before this test, but Unknown is rejected before any query,
            // because it maps to no WAN device.
            if (ConnectivityTypeForScenario == ConnectivityTypeForScenario.Unknown)
            {
                throw new Exception("This page cannot be shown if scenario is Unknown");
            }

            // The check starts right after the scenario is set, and this method awaits it.
            await StartNetworkConnectivityCheckAsync();
        }

        private NetworkDeviceId GetNetworkDeviceIdFromScenario()
        {
            // For example, NetworkWifi maps to WanWifi, which becomes the third device queried.
            return ConnectivityTypeForScenario switch
            {
                ConnectivityTypeForScenario.NetworkWired => NetworkDeviceId.WanEthernet,
                ConnectivityTypeForScenario.NetworkWifi => NetworkDeviceId.WanWifi,
                ConnectivityTypeForScenario.NetworkMobile => NetworkDeviceId.WanMobile,
                _ => throw new Exception("This page cannot be shown if scenario is Unknown"),
            };
        }
    }
}
