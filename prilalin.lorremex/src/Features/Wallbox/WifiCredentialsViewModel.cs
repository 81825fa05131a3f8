/*
 * Runs the screen where a user enters a wallbox's Wi-Fi network name and password, then moves on
 * to the next step of a setup or edit flow. OnNavigatedTo loads NetworkWallbox and IsPairing from
 * a WifiCredentialDto, and the Next command reads both to check, tidy and route. When IsUrban is
 * true, the credentials are first written over Bluetooth (connect, then write only the credential
 * parameters) before the connectivity-check page opens. Other chargers go to the pairing page or
 * the success page without any write. A blank password is swapped for a placeholder string on the
 * way forward and turned back into an empty string on return.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.BLE;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Extensions;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.repositories;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;

namespace prilalin.lorremex.Features.Wallbox
{
    public partial class WifiCredentialsViewModel : BaseViewModel
    {
        /// <summary>
        /// Set only in OnNavigatedTo and used everywhere else without null checks, so navigation
        /// must happen before any command runs.
        /// </summary>
        [ObservableProperty]
        [NotNull]
        private NetworkWallboxDto? _networkWallbox;

        /// <summary>
        /// Chooses between the Create and Edit connectivity DTOs for urban chargers, and between
        /// the pairing page and the success page for other chargers.
        /// </summary>
        [ObservableProperty]
        [NotNull]
        bool _isPairing;

        [ObservableProperty]
        [NotNull]
        bool _passwordVisible;

        private readonly IBleServiceWrapper _bleServiceWrapper;
        private readonly IWallboxRepository _wallboxRepository;
        private readonly IEvseService _evseService;

        public WifiCredentialsViewModel(
            ILogger<WifiCredentialsViewModel> logger,
            IBleServiceWrapper bleServiceWrapper,
            IWallboxRepository wallboxRepository,
            ISendMessages sender,
            IConnectionService connectionService,
            IEvseService evseService) : base(sender, connectionService, logger)
        {
            _bleServiceWrapper = bleServiceWrapper;
            _wallboxRepository = wallboxRepository;
            _evseService = evseService;
        }

        /// <summary>
        /// With AllowConcurrentExecutions set to false, the generated command ignores new runs
        /// while one is pending, so a double tap cannot navigate twice.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task BackAsync()
        {
            await Pop();
        }

        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task NextAsync()
        {
            await InnerNext();
        }

        private async Task InnerNext()
        {
            try
            {
                // Stops with an alert before anything on the wallbox is changed.
                if (NetworkWallbox.Wallbox.IsSsidMissing())
                {
                    await DisplayAlert(Localizator.Instance["Error"], Localizator.Instance["WifiSsIdPassEmpty"], Localizator.Instance["Ok"]);
                    return;
                }

                NetworkWallbox.Wallbox.TrimWifi();
                // Runs after TrimWifi, so a password of only spaces also becomes the placeholder.
                // OnNavigatedBack turns the placeholder back into an empty string for editing.
                NetworkWallbox.Wallbox.WifiPassword = string.IsNullOrWhiteSpace(NetworkWallbox.Wallbox.WifiPassword) ? "***EMPTY***" : NetworkWallbox.Wallbox.WifiPassword!;

                // Routing: an urban charger writes the credentials, then checks connectivity. A
                // pairing non-urban charger goes to the block/unblock pairing page. Anything else
                // goes straight to the success page.
                if (IsPairing || NetworkWallbox.Wallbox.IsUrban())
                {
                    if (NetworkWallbox.Wallbox.IsUrban())
                    {
                        SetBusy();

                        var writeResult = await WriteWifiCredentials();

                        if (writeResult)
                        {
                            if (IsPairing)
                            {
                                // The new NetworkWallboxDto wraps the same Network and Wallbox
                                // references held here.
                                await PushHelper.PushCheckConnectivityPage(this, CheckConnectivityDto.Create(new NetworkWallboxDto(NetworkWallbox.Network, NetworkWallbox.Wallbox)));
                            }
                            else
                            {
                                await PushHelper.PushCheckConnectivityPage(this, CheckConnectivityDto.Edit(new NetworkWallboxDto(NetworkWallbox.Network, NetworkWallbox.Wallbox)));
                            }
                        }
                        else
                        {
                            // Also shown when the connection fails, after ConnectToWallbox has
                            // already shown its Bluetooth alert.
                            await DisplayAlert(Localizator.Instance["Error"], Localizator.Instance["ErrorWritingWifiCredentials"], Localizator.Instance["Ok"]);
                        }
                    }
                    else
                    {
                        await PushHelper.PushBlockUnblockPairPage(this, BlockUnblockPairDto.Create(new NetworkWallboxDto(NetworkWallbox.Network, NetworkWallbox.Wallbox)));
                    }
                }
                else
                {
                    await PushHelper.PushSuccessPage(this, SuccessPageDto.Create(NetworkWallbox.Wallbox, NetworkWallbox.Network));
                }
            }
            catch (Exception ex)
            {
                // Catches any exception not handled below, including non-timeout connection errors
                // and write errors.
                await ManageExceptionAsync(ex);
            }
            finally
            {
                // Runs on every path, including the early SSID return and branches that never
                // called SetBusy.
                SetNotBusy();
            }
        }


        private async Task<bool> WriteWifiScenario()
        {
            CancellationTokenSource connectionCancellationToken = new CancellationTokenSource(BleServiceWrapperConsts.MediumCancellationTokenTimeout);

            var writeParamsResult = await _bleServiceWrapper.WriteParametersWithSettingsAsync(NetworkWallbox, ParametersSettings.OnlyWifiSsidParams, connectionCancellationToken);

            return writeParamsResult.HasErrors == false;
        }

        /// <summary>
        /// Returns false without writing when no connection is made.
        /// </summary>
        private async Task<bool> WriteWifiCredentials()
        {
            if (!await ConnectToWallbox())
            {
                return false;
            }

            // The timeout starts when the source is created, so it limits only the write that
            // follows.
            CancellationTokenSource connectionCancellationToken = new CancellationTokenSource(BleServiceWrapperConsts.MediumCancellationTokenTimeout);

            // OnlyWifiCredentialsParams limits what is sent. The write counts as a success only if
            // the result has no errors.
            var writeParamsResult = await _bleServiceWrapper.WriteParametersWithSettingsAsync(NetworkWallbox, ParametersSettings.OnlyWifiCredentialsParams, connectionCancellationToken);

            return writeParamsResult.HasErrors == false;
        }

        private async Task<bool> ConnectToWallbox()
        {
            // Checks the adapter state first, so no connection attempt is made while Bluetooth is
            // off.
            if (!_bleServiceWrapper.IsBluetoothStateOn())
            {
                await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["ErrorCommunicationBluetooth"], Localizator.Instance["Ok"]);
                return false;
            }

            BleServiceResult<string> connectionResult;
            try
            {
                // The connection request is built from the wallbox serial number through the
                // repository. Only TimeoutException is turned into an alert here; other exceptions
                // reach InnerNext's catch.
                connectionResult = await ConnectToDevice(_bleServiceWrapper, await CreateConnectionRequest(_wallboxRepository, NetworkWallbox.Wallbox.SerialNumber));
            }
            catch (TimeoutException exception)
            {
                await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["ErrorCommunicationBluetooth"], Localizator.Instance["Ok"]);
                return false;
            }

            // Only Success returns true. Failed also logs the error message wrapped in an
            // Exception, and any other state just shows the alert.
            if (connectionResult.State == ChargerServiceState.Success)
            {
                return true;
            }
            else if (connectionResult.State == ChargerServiceState.Failed)
            {
                _logger.LogError("{@Exception}", new Exception(connectionResult.ErrorMessage));
                await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["ErrorCommunicationBluetooth"], Localizator.Instance["Ok"]);
                return false;
            }
            else
            {
                await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["ErrorCommunicationBluetooth"], Localizator.Instance["Ok"]);
                return false;
            }
        }


        public override async Task OnNavigatedBack(object parameters)
        {
            // Reverses the placeholder set in InnerNext, so the field shows empty again rather
            // than the marker text.
            NetworkWallbox.Wallbox.WifiPassword = NetworkWallbox.Wallbox.WifiPassword == "***EMPTY***" ? string.Empty : NetworkWallbox.Wallbox.WifiPassword;
        }

        public override async Task OnNavigatedTo(object parameters)
        {
            var navigationParams = (WifiCredentialDto)parameters;
            NetworkWallbox = navigationParams.NetworkWallbox;
            IsPairing = navigationParams.IsPairing;

            // For manually entered credentials, the stored Wi-Fi fields are cleared so the user
            // starts from empty inputs.
            if (NetworkWallbox.Wallbox.ManualInsertWifiCredential)
            {
                NetworkWallbox.Wallbox.EraseWifi();
            }
        }

        [RelayCommand]
        private void SwitchPasswordVisibility()
        {
            // Only flips the flag; the view binds to PasswordVisible to mask or show the text.
            PasswordVisible = !PasswordVisible;
        }
    }
}
