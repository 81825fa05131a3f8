using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.repositories;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox.Configuration.SuperAdmin
{
    public partial class SetServerLinkPopupViewModel : BasePopupViewModel
    {
        private readonly IBleServiceWrapper _bleServiceWrapper;
        private readonly IWallboxRepository _wallboxRepository;
        private readonly IWallboxService _wallboxService;

        [ObservableProperty]
        private string _serialNumber;

        /// <summary>
        /// While a save is running the command cannot execute, so repeated taps do not start
        /// overlapping saves.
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
            // The cast throws if data is not a SetServerLinkPopupDto, and null data fails when
            // SerialNumber is read.
            var info = (SetServerLinkPopupDto)data;
            SerialNumber = info.SerialNumber;
            
            return base.OnNavigatedTo(info);
        }

        private async Task ConnectToWb()
        {
            // Only the Connected case sets this to true.
            var isWallboxConnected = false;

            var response = await ConnectToDevice(
                _bleServiceWrapper,
                await CreateConnectionRequest(_wallboxRepository, SerialNumber, false));

            switch (response.State)
            {
                case Constants.ChargerServiceState.Connected:
                    isWallboxConnected = true;

                    break;
                case Constants.ChargerServiceState.Error:
                    await ManageExceptionAsync(new Exception(response.ErrorMessage));

                    await NavigateBack();

                    break;
                case Constants.ChargerServiceState.ManuallyDisconnected:
                    break;
            }

            // Every state except Connected ends here, including Error and ManuallyDisconnected, so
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
