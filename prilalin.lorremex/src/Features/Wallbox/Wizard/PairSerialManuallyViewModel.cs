/*
 * Drives a wizard step where the user types a wallbox serial number and PUK for the network
 * wallbox passed in on navigation. OnNavigatedTo must run first: it stores that NetworkWallbox,
 * prefills the fields and, on pro-safety networks, picks a master or slave label. The Next command
 * then checks connectivity and input, verifies the PUK, looks up the device profile by serial,
 * writes the results onto the shared NetworkWallbox and pushes the auto-update page with it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using prilalin.lorremex.Dto;

namespace prilalin.lorremex.Features.Wallbox.Wizard
{
    public partial class PairSerialManuallyViewModel : BaseViewModel
    {
        private readonly IWallboxService _wallboxService;
        private readonly IDeviceProfileService _deviceProfileService;

        [ObservableProperty] string _serial;
        [ObservableProperty] string _puk;
        [ObservableProperty] bool _isMasterSlave;
        [ObservableProperty] string _masterSlaveText;
        [ObservableProperty] string _name;
        private prilalin.lorremex.common.Dtos.NetworkWallboxDto NetworkWallbox { get; set; }
        /// <summary>
        /// Reads through NetworkWallbox, so it is only usable after OnNavigatedTo has set it.
        /// </summary>
        private prilalin.lorremex.common.BleModel.EVSEOperationgMode WallboxOperatingMode => NetworkWallbox.OperatingMode;

        public PairSerialManuallyViewModel(IWallboxService wallboxService, IDeviceProfileService deviceProfileService, ISendMessages sender, IConnectionService connectionService) : base(sender, connectionService)
        {
            _wallboxService = wallboxService;
            _deviceProfileService = deviceProfileService;
        }

        public override Task OnNavigatedTo(object data)
        {
            // The navigation data must be a PairSerialManuallyDto, or this cast throws.
            var networkWallboxDto = (PairSerialManuallyDto)data;
            NetworkWallbox = networkWallboxDto.NetworkWallbox;
            // Serial and PUK are prefilled only when a wallbox is attached; otherwise they keep
            // their earlier values.
            if (NetworkWallbox.Wallbox != null)
            {
                Serial = NetworkWallbox.Wallbox.SerialNumber;
                Puk = NetworkWallbox.Wallbox.Puk;
            }

            IsMasterSlave = NetworkWallbox.Network.NetworkAttributeDto.NetworkType == NetworkType.ProSafetyNetwork;
            // MasterSlaveText is set only on pro-safety networks and keeps any earlier value
            // otherwise.
            if (IsMasterSlave)
            {
                MasterSlaveText = WallboxOperatingMode == EVSEOperationgMode.Slave
                                        ? Localizator.Instance["AssociateSlave"]
                                        : Localizator.Instance["AssociateMaster"];
            }

            return base.OnNavigatedTo(data);
        }

        /// <summary>
        /// Disallowing concurrent runs stops a second tap from starting another pairing while one
        /// is pending.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task Next() {
            // The offline check runs before InnerNext, so IsBusy is never raised when there is no
            // connection.
            if (IsOffline)
            {
                await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["InternetRequired"], Localizator.Instance["Ok"]);
                return;
            }
            await InnerNext();
            return;
        }

        private async Task InnerNext()
        {
            try
            {
                IsBusy = true;

                if (string.IsNullOrEmpty(Serial) || string.IsNullOrEmpty(Puk))
                {
                    await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["WizardMissingSerialNumberPuk"], Localizator.Instance["Ok"]);
                    return;
                }

                // The serial is trimmed and upper-cased, so " ab12 " becomes "AB12"; the PUK is
                // only trimmed and keeps its case.
                var serial = Serial.Trim().ToUpper();
                var puk = Puk.Trim();

                var isValid = _wallboxService.IsValidPuk(serial, puk);
                if (!isValid)
                {
                    await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["WizardWrongPuk"], Localizator.Instance["Ok"]);
                    // Unlike a missing entry, a wrong PUK ends the wizard by popping to the root
                    // page on the main thread.
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await PopToRoot();
                    });
                    return;
                }

                var deviceProfileDto = await _deviceProfileService.GetDeviceProfileIdAsync(serial);
                // With no profile for this serial, the user stays on the page and can correct the
                // entry.
                if (deviceProfileDto == null)
                {
                    await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["DeviceProfleNotFound"], Localizator.Instance["Ok"]);
                    return;
                }

                // A wallbox whose profile name is "CH01" is refused on a pro-safety network, and
                // the wizard is left.
                if (NetworkWallbox.Network.NetworkAttributeDto.NetworkType == NetworkType.ProSafetyNetwork && deviceProfileDto.Name =="CH01")
                {
                    await DisplayAlert(Localizator.Instance["Warning"], string.Format(Localizator.Instance["WizardChargyWallboxInPSNetworkError"], serial), Localizator.Instance["Ok"]);
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await PopToRoot();
                    });
                    return;
                }

                // With a blank Name and serial "AB12", the alias becomes "AB12".
                var alias = string.IsNullOrWhiteSpace(Name) ? serial : Name;

                // These writes change the NetworkWallbox object from the navigation data, which
                // the next page receives; a null WallboxAttribute would throw here and go to the
                // catch block.
                NetworkWallbox.Wallbox.WallboxAttribute!.WallboxName = alias;
                NetworkWallbox.Wallbox.SerialNumber = serial;
                NetworkWallbox.Wallbox.Puk = puk;
                NetworkWallbox.Wallbox.DeviceProfileId = deviceProfileDto.Id;
                NetworkWallbox.Wallbox.WallboxType = deviceProfileDto.Name;

                await PushHelper.PushAutoUpdatePage(this,AutoupdatePageDto.Create(NetworkWallbox, deviceProfileDto));
            }
            catch (Exception ex)
            {
                await ManageExceptionAsync(ex, true, true);
            }
            finally
            {
                // Runs on every path, including the early returns, so the busy state is always
                // cleared.
                IsBusy = false;
            }
        }
    }
}
