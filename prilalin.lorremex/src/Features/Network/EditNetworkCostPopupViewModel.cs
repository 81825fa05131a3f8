/*
 * Lets the user edit a network's energy cost in a popup. The network arrives as the navigation
 * parameter, and its stored cost, an integer scaled by a thousand, is shown as a decimal. Save
 * converts the entered value back, sends the updated network through the network service and
 * navigates back. A failed update puts the previous value back before the error is handled.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Network
{
    public partial class EditNetworkCostPopupViewModel(
        INetworkService networkService) 
        : BasePopupViewModel()
    {

        #region Fields

        /// <summary>
        /// Empty until OnNavigatedTo fills it; reset to null after every save attempt.
        /// </summary>
        [ObservableProperty] private decimal? _cost;

        private readonly INetworkService _networkService = networkService;

        /// <summary>
        /// Assigned in OnNavigatedTo, which must run before Save.
        /// </summary>
        private NetworkDto _networkDto = null!;

        #endregion

        #region Commands

        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task Save()
        {
            await this.InnerSaveCommand();
        }

        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task BackAsync()
        {
            await this.NavigateBack();
        }
        #endregion

        #region Overrides

        public override Task OnNavigatedTo(object? parameters)
        {
            _networkDto = (NetworkDto)parameters!;
            // A stored zero leaves the field empty instead of showing 0; otherwise 1250 is shown
            // as 1.25.
            if (_networkDto.NetworkAttributeDto.EnergyCostMulByThousand != 0)
                this.Cost = (decimal)_networkDto.NetworkAttributeDto.EnergyCostMulByThousand/ 1000;

            return base.OnNavigatedTo(parameters);
        }

        #endregion

        #region Private methods

        private async Task InnerSaveCommand()
        {
            const int oneThousand = 1000;

            try
            {
                if (this.IsOffline)
                    throw new ConnectivityException();

                if (this.Cost < 0)
                    throw new Exception();

                // Example: 1.2345 becomes 1234.5, and the cast drops the fraction, giving 1234. A
                // null Cost makes the cast throw, and the outer catch handles it.
                var newEnergyCostMulByThousand = Math.Abs((short)(this.Cost * oneThousand)!);
                
                // An unchanged value skips the service call.
                if (newEnergyCostMulByThousand ==
                    this._networkDto.NetworkAttributeDto.EnergyCostMulByThousand)
                {
                    await this.NavigateBack();
                    return;
                }

                IsBusy = true;

                var previousEnergyCostMulByThousand =
                    _networkDto.NetworkAttributeDto.EnergyCostMulByThousand;

                _networkDto.NetworkAttributeDto.EnergyCostMulByThousand =
                    newEnergyCostMulByThousand;

                try
                {
                    await _networkService.UpdateNetworkAsync(_networkDto);
                }
                catch
                {
                    // Restores the shared DTO so it does not keep a cost that was never saved.
                    _networkDto.NetworkAttributeDto.EnergyCostMulByThousand =
                        previousEnergyCostMulByThousand;
                    throw;
                }
                await this.NavigateBack();
            }
            catch (Exception ex)
            {
                await this.ManageExceptionAsync(ex);
            }
            finally
            {
                IsBusy = false;
                // Clears the input whether the save succeeded or failed.
                Cost = null;
            }
        }

        #endregion
    }
}
