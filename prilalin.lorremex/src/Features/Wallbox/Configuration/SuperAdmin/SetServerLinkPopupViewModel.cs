/*
 * Backs a popup where a server link is typed in and written over Bluetooth to the wallbox whose
 * serial number came with navigation. OnNavigatedTo takes a SetServerLinkPopupDto, copies its
 * serial number into SerialNumber and keeps the whole object in _info, which is handed back when
 * the popup closes. Save checks the link, connects first if needed, then writes the trimmed link
 * under a timeout. Back only navigates away. OnNavigatedTo has to run before Save, because both
 * the connection check and the write use SerialNumber.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.repositories;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.Features.Wallbox.Configuration.SuperAdmin
{
    public partial class SetServerLinkPopupViewModel : BasePopupViewModel
    {
        private readonly IBleServiceWrapper _bleServiceWrapper;
        private readonly IWallboxRepository _wallboxRepository;
        private readonly IWallboxService _wallboxService;

        [ObservableProperty]
        private string _serialNumber;

        [ObservableProperty]
        private string _serverLink;

        /// <summary>
        /// The object received on navigation, returned unchanged by Popup.CloseAsync after a
        /// successful write.
        /// </summary>
        private SetServerLinkPopupDto _info;

        /// <summary>
        /// With concurrent executions disabled, the toolkit command cannot run again while a save
        /// is running, so a double tap does not start a second write.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task Save()
        {
            await InnerSetServerLink();
        }

        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task Back()
        {
            await NavigateBack();
        }

        public SetServerLinkPopupViewModel(
            IBleServiceWrapper bleServiceWrapper,
            IWallboxRepository wallboxRepository,
            IWallboxService wallboxService) : base(null)
        {
            _bleServiceWrapper = bleServiceWrapper;
            _wallboxRepository = wallboxRepository;
            _wallboxService = wallboxService;
        }

        public override Task OnNavigatedTo(object data)
        {
            // A payload of another type throws an InvalidCastException here; a null payload casts
            // to null and then fails on the next line.
            var info = (SetServerLinkPopupDto)data;
            SerialNumber = info.SerialNumber;
            _info = info;
            
            return base.OnNavigatedTo(info);
        }

        /// <summary>
        /// Writes the link over Bluetooth and closes the popup once the wallbox confirmed it; the
        /// superadmin page then reads the link back. A blank or malformed link is refused before
        /// anything is written.
        /// </summary>
        private async Task InnerSetServerLink()
        {
            // TryCreate returns false for null and requires an absolute URI, so blank input or a
            // value without a scheme, such as "host/path", shows the warning and nothing is sent.
            if (!Uri.TryCreate(ServerLink?.Trim(), UriKind.Absolute, out _))
            {
                await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["ServerLinkNotValid"], Localizator.Instance["Ok"]);
                return;
            }

            try
            {
                IsBusy = true;
                if (!_bleServiceWrapper.IsConnectedTo(SerialNumber))
                {
                    await ConnectToWb();
                    // If the connection still failed, ConnectToWb has already shown its warning
                    // and navigated back, so the method only leaves; finally clears IsBusy.
                    if (!_bleServiceWrapper.IsConnectedTo(SerialNumber))
                    {
                        return;
                    }
                }

                // The using declaration disposes the token source when the try block ends,
                // whichever way it ends.
                using var cts = new CancellationTokenSource(BleServiceWrapperConsts.DefaultCancellationTokenTimeout);
                // The link is trimmed again so the value written is the same one that passed
                // validation.
                var result = await _bleServiceWrapper.WriteServerLink(ServerLink.Trim(), cts);
                if (result.State != ChargerServiceState.ServerLinkWritten)
                {
                    _logger.LogError("{@Method} {@State} {@Message}", nameof(IBleServiceWrapper.WriteServerLink), result.State, result.ErrorMessage);
                    await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["ErrorCommunicationBluetooth"], Localizator.Instance["Ok"]);
                    return;
                }

                await Popup.CloseAsync(_info);
            }
            catch (Exception e)
            {
                // Failures while connecting, writing or closing land here rather than escaping the
                // command.
                await ManageExceptionAsync(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ConnectToWb()
        {
            var isWallboxConnected = false;

            var response = await ConnectToDevice(
                _bleServiceWrapper,
                await CreateConnectionRequest(_wallboxRepository, SerialNumber, false));

            switch (response.State)
            {
                case ChargerServiceState.Connected:
                    isWallboxConnected = true;

                    break;
                case ChargerServiceState.Error:
                    // The error message is reported here, and the method then falls through to the
                    // generic warning below.
                    await ManageExceptionAsync(new Exception(response.ErrorMessage));

                    break;
                case ChargerServiceState.Disconnected:
                    break;
            }

            // Every state except Connected ends here, including Error and Disconnected, so
            // an Error response reports its message and then also shows this warning.
            if (!isWallboxConnected)
            {
                await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["OnlineToUpdate"], Localizator.Instance["Ok"]);

                await NavigateBack();

                IsBusy = false;
            }
        }
    }
}
