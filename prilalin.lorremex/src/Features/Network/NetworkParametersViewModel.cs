/*
 * Drives a network's parameters page. On arrival it reads the network from a NetworkPageDto, works
 * out the display text for maximum power and layout, checks whether the current user is an admin
 * member, and loads the manageable wallboxes sorted by operating mode then name, with favourite
 * info added. Editing is refused while eco mode is on; otherwise it registers a remote maintenance
 * and pushes the electrical edit page with copies of the network and the wallbox list. When that
 * page navigates back with true, the maintenance is removed, locally first and remotely when
 * online. Service events refresh the network or the wallbox list until NavigateBack unsubscribes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.CustomEventArgs;
using prilalin.lorremex.services.Services;
using System.Collections.ObjectModel;
using prilalin.lorremex.common.Exceptions;

namespace prilalin.lorremex.Features.Network
{
    public partial class NetworkParametersViewModel : BaseViewModel
    {
        private readonly IWallboxService _wallboxService;
        private readonly IFavoritesService _favoriteService;
        private readonly INetworkService _networkService;
        private readonly IMaintenanceService _maintenanceService;
        private readonly IUserService _userService;

        /// <summary>
        /// Full, unsorted result of the last GetMyWallboxes call; it feeds the maintenance DTO and
        /// the edit flow, while MyWallboxes holds the sorted view.
        /// </summary>
        [ObservableProperty] private IList<IWallboxDto> _allWallboxes = null!;
        [ObservableProperty] private ObservableCollection<FavoriteWallboxDto> _myWallboxes = null!;
        [ObservableProperty] private ObservableCollection<SelectableChargesTransactionDto> _selectableTransactions = null!;

        [ObservableProperty] private NetworkDto _networkDto = null!;
        [ObservableProperty] private string? _networkUid;

        [ObservableProperty] private bool _isJunkMaintenance;
        /// <summary>
        /// Records that a maintenance is active for this page, either inserted here or pending on
        /// load, so OnNavigatedBack knows whether to remove it.
        /// </summary>
        [ObservableProperty] private bool _hiddenIsJunkMaintenance;

        [ObservableProperty] private bool _isAdmin;

        [ObservableProperty] private string _formattedMaxPower = null!;
        [ObservableProperty] private string _networkLayoutDescription = null!;

        /// <summary>
        /// Once set, CheckIfIsAdmin returns the stored IsAdmin without calling the services again.
        /// </summary>
        private bool CheckIfIsAdminLoaded { get; set; }

        public NetworkParametersViewModel(ISendMessages sender, IConnectionService connectionService, IWallboxService wallboxService, IUserService userService, INetworkService networkService, IMaintenanceService maintenanceService, IFavoritesService favoriteService) : base(sender, connectionService)
        {
            _wallboxService = wallboxService;
            _userService = userService;
            _networkService = networkService;
            _maintenanceService = maintenanceService;

            // These subscriptions last until Unsubscribe, which only NavigateBack calls; both
            // network events share one handler.
            _wallboxService.WallboxUpdated += WallboxUpdatedEventHandler;
            _networkService.OnNetworkMembersUpdated += NetworkUpdatedEventHandler;
            _networkService.OnNetworkUpdated += NetworkUpdatedEventHandler;
            _favoriteService = favoriteService;
        }

        /// <summary>
        /// With concurrent executions disabled, the generated command stays unavailable while
        /// running, so a second tap cannot insert a second maintenance.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task EditNetworkSettings()
        {
            try
            {
                if (!await CheckIsConnectedWithRetryAlert(Localizator.Instance["MustBeOnlineNetworkEdit"]))
                    return;

                await InnerEditNetworkSettingsCommand();
            }
            catch (Exception ex)
            {
                await ManageExceptionAsync(ex);
            }
        }

        public override async Task NavigateBack()
        {
            Unsubscribe();
            await base.NavigateBack();
        }

        /// <summary>
        /// True when the list is null or empty or lacks the serial. For example, an update for "X"
        /// while the list holds "A" and "B" is ignored.
        /// </summary>
        private bool NotRelevantUpdate(string serialNumber) =>
            !MyWallboxes.SafeAny() ||
            !MyWallboxes.Any(x => x.SerialNumber == serialNumber);

        private async Task InnerEditNetworkSettingsCommand()
        {
            // Eco mode is checked before anything is created, so a refused edit leaves no
            // maintenance behind.
            if (NetworkDto.NetworkAttributeDto.EcoModeEnabled)
            {
                await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["CannotEditNetworkWhenEcoOn"], Localizator.Instance["Ok"]);
                return;
            }

            // PutNetworkInMaintenance has already shown its own alert when it returns false.
            if (!await PutNetworkInMaintenance())
                return;

            // Set only after the insert succeeded, so a true result from the edit page triggers
            // RemoveFromMaintenance.
            HiddenIsJunkMaintenance = true;

            var updateDto = NetworkUpdateDto.StartEditing(NetworkDto.NetworkAttributeDto.NetworkType);

            // A new list object is passed, holding the same wallbox references, so the edit flow
            // cannot change the AllWallboxes list itself.
            var createDto = NetworkCreateElectricalDto.Create(NetworkDto.CreateDeepCopy(), new List<IWallboxDto>(AllWallboxes), updateDto);

            await PushHelper.PushNetworkCreateElectrical(this, createDto);
        }

        private async Task<bool> PutNetworkInMaintenance()
        {
            // Every path clears the busy state: the availability failure does it explicitly, and
            // the try paths do it through finally.
            SetBusy();

            var maintenanceDto = MaintenanceDto.Insert(NetworkDto, AllWallboxes);

            if (!await _maintenanceService.IsRemoteMaintenanceAvailable(NetworkUid))
            {
                await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["Api_Error_27"], Localizator.Instance["Ok"]);
                SetNotBusy();
                return false;
            }

            try
            {
                await _maintenanceService.InsertMaintenanceAsync(maintenanceDto);
                return true;
            }
            catch (MaintenanceException ex)
            {
                await DisplayAlert(Localizator.Instance["Warning"],
                                        Localizator.Instance[ex.Message],
                                        Localizator.Instance["Ok"]);
            }
            catch (Exception)
            {
                await DisplayAlert(Localizator.Instance["Warning"],
                                       Localizator.Instance["Api_Error_27"],
                                       Localizator.Instance["Ok"]);
            }
            finally
            {
                SetNotBusy();
            }

            return false;
        }

        private void Unsubscribe()
        {
            _wallboxService.WallboxUpdated -= WallboxUpdatedEventHandler;
            _networkService.OnNetworkMembersUpdated -= NetworkUpdatedEventHandler;
            _networkService.OnNetworkUpdated -= NetworkUpdatedEventHandler;
        }

        public override async Task OnNavigatedTo(Object? data = null)
        {
            try
            {
                SetBusy();
                // Data must be a NetworkPageDto. A wrong type or null fails here or on dto.Network
                // and ends in ManageExceptionAsync.
                var dto = (NetworkPageDto)data!;

                IsJunkMaintenance = dto.Network.IsPendingMaintenance;
                HiddenIsJunkMaintenance = IsJunkMaintenance;

                // PrepareNetwork must run first because it sets NetworkUid and IsAdmin, which
                // InnerRefreshWallboxList uses.
                await PrepareNetwork(dto.Network);

                await InnerRefreshWallboxList();
            }
            catch (Exception ex)
            {
                await ManageExceptionAsync(ex);
            }
            finally
            {
                SetNotBusy();
            }
        }

        public override async Task OnNavigatedBack(Object? data = null)
        {
            try
            {
                // Removal needs both the flag and a boxed true from the returning page; any other
                // data only redraws the list.
                if (HiddenIsJunkMaintenance && data is bool && (bool)data)
                    await RemoveFromMaintenance();

                // Redraw re-sorts the current list instead of fetching it again from the network.
                await InnerRedrawWallboxList();
            }
            catch (Exception ex)
            {
                await ManageExceptionAsync(ex);
            }
            finally
            {
                SetNotBusy();
            }
        }

        private void SetNetworkDtoAndUid(NetworkDto data)
        {
            NetworkDto = data;
            NetworkDto.NetworkAttributeDto = data.NetworkAttributeDto;
            NetworkUid = data.Uid;
        }

        private async Task PrepareNetwork(NetworkDto data)
        {
            try
            {
                SetNetworkDtoAndUid(data);

                FormattedMaxPower = NetworkDto.NetworkAttributeDto.SupplyMaxPowerFmt;

                // Unknown enum values fall back to Undefined, and the Optimized label is a literal
                // that is not localized.
                NetworkLayoutDescription = NetworkDto.NetworkAttributeDto.NetworkType switch
                {
                    NetworkType.NoType => Localizator.Instance["Undefined"],
                    NetworkType.Optimized => "Power Sharing (Master&Slave)",
                    NetworkType.Scalable => Localizator.Instance["FixPower"],
                    NetworkType.Customized => Localizator.Instance["WizardLabelManagementOption2"],
                    NetworkType.ExternalMaster => Localizator.Instance["ExternalMasterNewtork"],
                    _ => Localizator.Instance["Undefined"]
                };

                // Only ConnectivityException is handled here; other errors reach OnNavigatedTo's
                // catch. This finally clears busy before the wallbox list is loaded.
                IsAdmin = await CheckIfIsAdmin();
            }
            catch (ConnectivityException conEx)
            {
                await ManageExceptionAsync(conEx);
            }
            finally { SetNotBusy(); }
        }

        /// <summary>
        /// A user counts as admin when any network member has the Admin role and an email equal to
        /// the current user's email.
        /// </summary>
        private async Task<bool> CheckIfIsAdmin()
        {
            if (CheckIfIsAdminLoaded)
                return IsAdmin;

            var user = await _userService.FindUserByEmailAsync();
            var members = await _networkService.GetAllMembersInNetworkAsync(NetworkDto, true, false);
            var me = members.FirstOrDefault(u => u.User.Id == user.Id);
            IsAdmin = members.Any(u => u.Role == MemberRole.Admin && u.User.Email == user.Email);

            CheckIfIsAdminLoaded = true;
            return IsAdmin;
        }

        private async Task RemoveFromMaintenance()
        {
            // The local maintenance is junked first, whatever the connectivity.
            await _maintenanceService.JunkLocalMaintenanceAsync(NetworkDto);

            // Offline, the remote maintenance stays: IsJunkMaintenance shows it as pending and
            // HiddenIsJunkMaintenance remains true.
            if (IsOffline)
            {
                IsJunkMaintenance = true;
                await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["PendingMaintenanceNetworkAlert"], Localizator.Instance["Ok"]);
                return;
            }

            try
            {
                SetBusy();
                // If the delete throws, both flags keep their values and the exception reaches
                // OnNavigatedBack's catch.
                await _maintenanceService!.DeleteMaintenanceAsync(NetworkUid!);
                HiddenIsJunkMaintenance = false;
                IsJunkMaintenance = false;
            }
            finally
            {
                SetNotBusy();
            }
        }

        private async Task InnerRedrawWallboxList()
        {
            await Task.Delay(1);
            MyWallboxes = await RedrawWallboxes();
        }

        private async Task<ObservableCollection<FavoriteWallboxDto>> RedrawWallboxes()
        {
            try
            {
                // On failure an empty collection is returned, and it replaces MyWallboxes.
                var ordered = MyWallboxes
                        .OrderBy(wb => wb.WallboxAttribute.OperationgMode)
                        .ThenBy(wb => wb.WallboxAttribute.WallboxName);

                return new ObservableCollection<FavoriteWallboxDto>(await _favoriteService.GetFavouritesWbInfo(ordered));

            }
            catch (Exception ex)
            {
                await ManageExceptionAsync(ex);
                return new ObservableCollection<FavoriteWallboxDto>();
            }
        }

        /// <summary>
        /// As an async void event handler, it must catch its own exceptions. It replaces NetworkDto
        /// and NetworkUid only; FormattedMaxPower, NetworkLayoutDescription and IsAdmin are not
        /// recomputed.
        /// </summary>
        private async void NetworkUpdatedEventHandler(object? sender, StringEventArgs e)
        {
            if (IsOffline)
                return;

            try
            {
                SetNetworkDtoAndUid(await _networkService.GetNetworkByUid(e.Value));
            }
            catch (Exception ex)
            {
                await ManageExceptionAsync(ex);
            }
        }

        /// <summary>
        /// Updates for wallboxes not shown are skipped; a relevant one refetches the whole list
        /// rather than patching one entry.
        /// </summary>
        private async void WallboxUpdatedEventHandler(object? sender, StringEventArgs e)
        {
            if (NotRelevantUpdate(e.Value))
                return;

            try
            {
                await InnerRefreshWallboxList();
            }
            catch (Exception ex)
            {
                await ManageExceptionAsync(ex);
            }
        }

        private async Task InnerRefreshWallboxList()
        {
            MyWallboxes = await GetMyWallboxes(NetworkUid!);
        }

        private async Task<ObservableCollection<FavoriteWallboxDto>> GetMyWallboxes(string uid)
        {
            // IsAdmin is passed along, so it must already be set, as PrepareNetwork does on
            // navigation.
            var wallboxes = await _networkService.GetManageableWallboxesInNetworkAsync(uid, IsAdmin);
            AllWallboxes = wallboxes.ToList();

            var ordered = wallboxes
                    .OrderBy(wb => wb.WallboxAttribute.OperationgMode)
                    .ThenBy(wb => wb.WallboxAttribute.WallboxName);

            return new ObservableCollection<FavoriteWallboxDto>(await _favoriteService.GetFavouritesWbInfo(ordered));
        }
    }
}
