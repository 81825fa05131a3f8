/*
 * Page for adding a member to a network by email, with a role and an optional set of wallboxes.
 * Navigation supplies the network and its wallboxes, which become unticked selectable items. The
 * wallbox popup replaces that list with the user's ticks and refreshes the label. Saving checks
 * connectivity and the email, sends the ticked serial numbers with the chosen role to the network
 * service, and turns two API error statuses into warnings. Only a successful add shows a
 * confirmation and pops the page, handing back the network.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.services.Utils;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.Features.Network.User
{
    public partial class NewNetworkMemberPageViewModel: BaseViewModel
    {
        [ObservableProperty] private NetworkDto _network;
        [ObservableProperty] private MemberRoleDescription[] _typeItems;
        [ObservableProperty] private MemberRoleDescription _selectedType;
        [ObservableProperty] private IEnumerable<SelectableWallboxDto> _selectedWallboxes;
        [ObservableProperty] private string _emailToAdd;
        [ObservableProperty] private string _selectedWallboxesLabel;
        private readonly INetworkService _networkService;
        /// <summary>
        /// Set by the view to open its role picker; the command does nothing while it is unset.
        /// </summary>
        public Action OnOpenTypePicker;

        public NewNetworkMemberPageViewModel(
           ISendMessages sender,
           IConnectionService connectionService,
           INetworkService networkService
            ) : base(sender, connectionService)
        {
            _networkService = networkService;
            TypeItems = new[]
            {
                new MemberRoleDescription {Description = Localizator.Instance[nameof(Localization.Admin)], Role = MemberRole.AdminNetworkMember},
                new MemberRoleDescription {Description = Localizator.Instance[nameof(Localization.BaseMember)], Role = MemberRole.BaseNetworkMember}
            };
            // Index 1 is the base member entry, so new members start as base members unless the
            // picker changes it.
            SelectedType = TypeItems[1];
        }

        public override async Task OnNavigatedTo(object parameters)
        {
            try
            {
                var configParameters = (NewNetworkMemberPageDto)parameters;
                Network = configParameters.Network;
                // Every wallbox starts unticked and labelled with the network's display name; a
                // failure here, such as a parameter of the wrong type, goes to the exception
                // handler with forceReturn.
                SelectedWallboxes =
                    configParameters.Wallboxes.Select(x => new SelectableWallboxDto(
                        x.WallboxType,
                        x.SerialNumber,
                        x.WallboxAttribute.WallboxName,
                        Network.NetworkAttributeDto.DisplayName,
                        false));
            }
            catch (Exception e)
            {
                await ManageExceptionAsync(e,forceReturn: true);
            }
        }

        [RelayCommand]
        private void OpenTypePicker()
        {
            OnOpenTypePicker?.Invoke();
        }
        
        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task OpenSelectWallboxesPopUpAsync() 
        {
            try
            {
                var dto = SelectWbPageDto.Create(SelectedWallboxes, Network);
                var selectedWallboxes = await PushHelper.ShowSelectWbPopup(this, dto);
                // A null result keeps the current list and label as they are.
                if (selectedWallboxes == null)
                {
                    return;
                }
                SelectedWallboxes = selectedWallboxes;
                // The label lists ticked names joined by commas with no space, so A and B give
                // "A,B"; nothing ticked gives an empty string.
                SelectedWallboxesLabel = string.Join(',',
                    SelectedWallboxes.Where(x => x.IsSelected)
                        .Select(x => x.WallboxName));
            }
            catch (Exception e)
            {
                await ManageExceptionAsync(e,forceReturn: true);
            }
        }
        
        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task SaveChanges() => await InnerSaveChangesCommand();
        
        private async Task InnerSaveChangesCommand()
        {
            // Set only after the service call returns, so the finally block shows the success
            // alert and pops only after a completed add.
            var added = false;
            try
            {
                // Throwing sends the offline case to the general handler in the catch block.
                if(ConnectionService.IsDisconnected()) throw new ConnectivityException();

                if (string.IsNullOrWhiteSpace(EmailToAdd))
                {
                    await DisplayAlert(Localizator.Instance[nameof(Localization.Error)], 
                        Localizator.Instance[nameof(Localization.NullEmail)] ?? "",
                        Localizator.Instance[nameof(Localization.OK)]);
                    // Returning here still runs the finally block; with added false it only calls
                    // SetNotBusy.
                    return;
                }

                // Busy is raised only after validation, so the empty-email alert is shown without
                // it.
                SetBusy();
                // Only serial numbers of ticked wallboxes are sent; an empty selection sends an
                // empty sequence.
                var selectedWallboxes = SelectedWallboxes.Where(x => x.IsSelected).Select(x => x.SerialNumber);
                await _networkService.AddMemberToNetworkAsync(Network.Uid, EmailToAdd, SelectedType.Role, selectedWallboxes);
                added = true;
            }
            catch (Exception e)
            {
                // An unknown email and a user already in the network each get their own warning
                // and leave the page open; any other error goes to ManageExceptionAsync.
                if (ApiUtils.IsApiExceptionWithStatus(e, ServiceResponseErrorStatus.ObjectNotExist))
                {
                    await DisplayAlert(Localizator.Instance[nameof(Localization.Warning)],
                        string.Format(Localizator.Instance[nameof(Localization.UserNotExists)], EmailToAdd),
                        Localizator.Instance[nameof(Localization.Ok)]);
                    return;
                }
                if (ApiUtils.IsApiExceptionWithStatus(e, ServiceResponseErrorStatus.UserAlreadyInNetwork))
                {
                    await DisplayAlert(Localizator.Instance[nameof(Localization.Warning)],
                        string.Format(Localizator.Instance[nameof(Localization.UserAlreadyInsideNetwork)], EmailToAdd, Network.NetworkAttributeDto.DisplayName),
                        Localizator.Instance[nameof(Localization.Ok)]);
                    return;
                }
                await ManageExceptionAsync(e,forceReturn: true);
            }
            finally
            {
                SetNotBusy();
                if (added)
                {
                    await DisplayAlert(
                        Localizator.Instance[nameof(Localization.Info)],
                        $"{Localizator.Instance[nameof(Localization.User)]} {EmailToAdd} {Localizator.Instance[nameof(Localization.UserAddedNetwork)]} {Network.NetworkAttributeDto.DisplayName} {Localizator.Instance[nameof(Localization.WithSuccess)]}",
                        Localizator.Instance[nameof(Localization.OK)]);
                    await Pop(Network);    
                }
            }
        }

        public override async Task NavigateBack()
        {
            // Pops on the main thread and passes the network back, as a successful save does.
            await MainThread.InvokeOnMainThreadAsync(async () => await Pop(Network));
            
        }
    }

    /// <summary>
    /// Pairs a localized label with the role it stands for, as listed in the role picker.
    /// </summary>
    public class MemberRoleDescription
    {
        public string Description { get; set; }
        public MemberRole Role { get; set; }
    }
}
