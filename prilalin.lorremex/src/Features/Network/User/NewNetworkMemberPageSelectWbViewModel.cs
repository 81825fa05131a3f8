/*
 * Popup that lets the user tick wallboxes while working on copies of the list it is given. On
 * navigation it builds two copies: SelectedWallboxesDataSource is edited by the tick and
 * select-all commands, and SelectedWallboxesDataSourceInput is left untouched. Confirming closes
 * the popup with the edited copy. Going back closes it with the untouched copy, so the caller gets
 * its earlier state. AllSelected sets every item's tick through its change hook, and
 * PreventAllSelectedTrigger mutes that hook while the initial value is set.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.Features.Network.User
{
    public partial class NewNetworkMemberPageSelectWbViewModel: BasePopupViewModel
    {
        [ObservableProperty] private bool _allSelected;
        /// <summary>
        /// When true, setting AllSelected does not push its value onto the items; it is raised only
        /// while OnNavigatedTo works out the starting value.
        /// </summary>
        [ObservableProperty] private bool _preventAllSelectedTrigger;
        [ObservableProperty] private ObservableCollection<SelectableWallboxDto> _selectedWallboxesDataSourceInput;
        [ObservableProperty] private ObservableCollection<SelectableWallboxDto> _selectedWallboxesDataSource;
        [ObservableProperty] private bool _wallboxListIsEmpty;

        public NewNetworkMemberPageSelectWbViewModel() : base(null)
        {
        }
        
        [RelayCommand]
        private void SelectWallbox(object o)
        {
            (o as SelectableWallboxDto).IsSelected = !(o as SelectableWallboxDto).IsSelected;
        }

        [RelayCommand]
        private async Task AddWallboxAsync()
        {
            await Popup.CloseAsync(SelectedWallboxesDataSource);
        }

        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task BackAsync() => await NavigateBack();
        
        public override async Task NavigateBack()
        {
            await Popup.CloseAsync(SelectedWallboxesDataSourceInput);
        }

        [RelayCommand]
        private void AllWallboxes()
        {
            AllSelected = !AllSelected;
        }
        
        public override async Task OnNavigatedTo(object parameters)
        {
            try
            {
                var configParameters = (SelectWbPageDto)parameters;
                SelectedWallboxesDataSource = new ObservableCollection<SelectableWallboxDto>(CopyOf(configParameters.SelectedWallboxes));
                SelectedWallboxesDataSourceInput = new ObservableCollection<SelectableWallboxDto>(CopyOf(configParameters.SelectedWallboxes));
                WallboxListIsEmpty = !configParameters.SelectedWallboxes.SafeAny();
                PreventAllSelectedTrigger = true;
                // All returns true for an empty list, so with no wallboxes the select-all toggle
                // starts on; with three items of which one is unticked it starts off.
                AllSelected = configParameters.SelectedWallboxes.All(x => x.IsSelected);
            }
            catch (Exception e)
            {
                await ManageExceptionAsync(e);
            }
            finally
            {
                // Cleared in finally rather than in the try, so the select-all hook works again
                // even if reading the parameters throws.
                PreventAllSelectedTrigger = false;
                IsBusy = false;
            }
        }

        partial void OnAllSelectedChanged(bool value)
        {
            if(PreventAllSelectedTrigger) return;
            // Writes the toggle to every item in the edited copy; ticking a single item does not
            // update AllSelected in return.
            SelectedWallboxesDataSource.ToList().ForEach(x => x.IsSelected = AllSelected);
        }

        /// <summary>
        /// New items with the same values, so ticks made in the popup do not reach the caller's
        /// list until it is returned.
        /// </summary>
        private static IEnumerable<SelectableWallboxDto> CopyOf(IEnumerable<SelectableWallboxDto> wallboxes)
        {
            return wallboxes.Select(x => new SelectableWallboxDto(x.WallboxType, x.SerialNumber, x.WallboxName, x.Network, x.IsSelected)).ToList();
        }
    }
}
