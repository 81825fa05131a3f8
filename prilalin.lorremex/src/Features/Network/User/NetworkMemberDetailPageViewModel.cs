/*
 * Drives a page that shows one network member's name, role and RFID, plus a tab listing the
 * network's wallboxes, each flagged by whether the member is linked to it. OnNavigatedTo reads the
 * navigation DTO, fetches the member's RFID and starts a background fetch of the member's EVSEs.
 * GetUserNetworkWbList consumes that fetch once, when the wallbox tab is first built; later
 * refreshes query again. The network service's role-updated event is subscribed in the constructor
 * and removed before leaving through NavigateBack, member removal or a change of the user's own
 * role. Removing a member or changing a role first checks the network's remote maintenance record
 * against the current user's email.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.CustomEventArgs;
using prilalin.lorremex.services.Helpers;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Network.User;

public partial class NetworkMemberDetailPageViewModel : BaseViewModel
{
    /// <summary>
    /// Indices of the tab view; the detail tab is forced on arrival, and the wallbox tab triggers a
    /// lazy load in LoadView.
    /// </summary>
    private const byte DetailTab = 0;
    private const byte WallboxesTab = 1;

    #region Managed objects       

    /// <summary>
    /// The member's RFID in this network, or null; when set, toggling a wallbox also adds it to or
    /// removes it from this RFID.
    /// </summary>
    private RfidDto Rfid;

    #endregion

    #region Not managed services

    private readonly IWallboxService _wallboxService;
    private readonly IEvseService _evseService;
    private readonly INetworkService _networkService;
    private readonly IMaintenanceService _maintenanceService;
    private readonly IDeviceProfileService _deviceProfileService;
    private readonly IRfidService _rfidService;
    private readonly ISecureStorageHelper _secureStorageHelper;

    #endregion

    #region Observable properties

    [ObservableProperty] private string _networkUid;
    [ObservableProperty] private MemberDto _member;
    /// <summary>
    /// Wallboxes passed in by navigation; null leaves the wallbox tab unbuilt.
    /// </summary>
    [ObservableProperty] private IEnumerable<IWallboxDto> _rawWallboxes;
    /// <summary>
    /// Stays null until LoadConfigurationTab succeeds, which LoadView uses to detect the first
    /// visit to the tab.
    /// </summary>
    [ObservableProperty] private ObservableCollection<SelectableWallboxDto> _wallboxes;
    [ObservableProperty] private string _memberFullname;
    [ObservableProperty] private string _memberRoleName;
    [ObservableProperty] private bool _hasRfids;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private ushort _selectedViewIndex;
    [ObservableProperty] private bool _isBaseMember;
    /// <summary>
    /// True only between starting WbUserLoadingTask in StartPreLoadWallboxes and its first use in
    /// GetUserNetworkWbList.
    /// </summary>
    [ObservableProperty] private bool _usePreLoaded;
    [ObservableProperty] private Task<IList<IWallboxDto>> _wbUserLoadingTask;

    #endregion

    #region Constructors

    public NetworkMemberDetailPageViewModel(ISendMessages sender, IConnectionService connectionService,
        IWallboxService wallboxService, INetworkService networkService, IMaintenanceService maintenanceService,
        IDeviceProfileService deviceProfileService, IRfidService rfidService, ISecureStorageHelper secureStorageHelper,
        IEvseService evseService)
        : base(sender, connectionService)
    {
        _wallboxService = wallboxService;
        _evseService = evseService;
        _networkService = networkService;
        _maintenanceService = maintenanceService;
        _deviceProfileService = deviceProfileService;
        _rfidService = rfidService;

        // Reloads the wallbox tab whenever a member role changes; must be matched by Unsubscribe
        // before the page is left.
        _networkService.OnNetworkMemberRoleUpdated += OnNetworkMemberRoleChangedUpdated;
        _secureStorageHelper = secureStorageHelper;
    }

    #endregion

    #region Commands

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Back() => await NavigateBack();

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task TabViewSelectedIndexChanged(int selectedViewIndex) => await LoadView(selectedViewIndex);

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task DeleteMember()
    {
        if (IsOffline)
        {
            await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["InternetRequired"],
                Localizator.Instance["Ok"]);
            return;
        }

        await InnerDeleteMember();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task SelectWallbox(SelectableWallboxDto item)
    {
        // Only base members' wallbox links can be toggled here, and a null item is ignored.
        if (item == null || !IsBaseMember)
        {
            return;
        }

        if (IsOffline)
        {
            await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["InternetRequired"],
                Localizator.Instance["Ok"]);
            return;
        }

        try
        {
            SetBusy();
            await InnerSelectEvse(item);
        }
        finally
        {
            SetNotBusy();
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task ChangeMemberType()
    {
        if (IsOffline)
        {
            await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["InternetRequired"],
                Localizator.Instance["Ok"]);
            return;
        }

        await InnerChangeMemberType();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task RefreshWallboxList() => await LoadConfigurationTab();
    #endregion

    #region Methods    
    /// <summary>
    /// Event handlers must be async void; GetMyWallboxes handles its own exceptions.
    /// </summary>
    private async void OnNetworkMemberRoleChangedUpdated(object sender, StringEventArgs e)
    {
        await LoadConfigurationTab();
    }

    private async Task InnerSelectEvse(SelectableWallboxDto wallbox)
    {
        try
        {
            // The flag is flipped before the calls, so the branch below acts on the new state:
            // true links, false unlinks.
            wallbox.IsSelected = !wallbox.IsSelected;
            var Evse = await _evseService.GetEvseBySerialNumberAsync(wallbox.SerialNumber, true);

            if (wallbox.IsSelected)
            {
                // Linking inserts the member relation by email, then adds the wallbox to the RFID
                // only when the device profile reports RFID support.
                await _wallboxService.CheckIfExistsAndInsertRelationOnTbAsync(Evse, Member.User.Email);

                if (Rfid is not null)
                {
                    var deviceProfile =
                        await _deviceProfileService.WallboxSupportRfid(wallbox.SerialNumber);

                    if (deviceProfile)
                    {
                        await _rfidService.AddEvseToRfid(Rfid.SerialNumber, wallbox.SerialNumber);
                    }
                }

                return;
            }

            // Unlinking removes the member's relation for this network and serial, and removes the
            // wallbox from the RFID only when it supports RFID.
            await _wallboxService.DeleteAsync(Member.Network.Uid, Member.User.Email, Evse.SerialNumber);

            if (Rfid is not null)
            {
                var deviceProfile =
                    await _deviceProfileService.WallboxSupportRfid(wallbox.SerialNumber);

                if (deviceProfile)
                {
                    await _rfidService.RemoveWallboxFromRfid(Rfid.SerialNumber, wallbox.SerialNumber);
                }
            }
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
    }

    private async Task LoadView(int selectedViewIndex)
    {
        // Loads only on the first visit to the wallbox tab; later changes come through
        // RefreshWallboxList or the role event.
        if (selectedViewIndex == WallboxesTab && Wallboxes == null)
        {
            await LoadConfigurationTab();
        }
    }

    private void Unsubscribe()
    {
        _networkService.OnNetworkMemberRoleUpdated -= OnNetworkMemberRoleChangedUpdated;
    }

    private async Task LoadConfigurationTab()
    {
        // Recomputed because the role may have changed since navigation.
        IsBaseMember = (MemberRole)Member.Role == MemberRole.BaseMember;

        Wallboxes = await GetMyWallboxes();
    }

    #endregion

    public override async Task OnNavigatedTo(object data)
    {
        try
        {
            // A null or wrongly typed argument throws here and is passed to ManageExceptionAsync.
            var nav = (NetworkMemberDetailPageDto)data;
            SelectedViewIndex = DetailTab;

            Member = nav.Member;
            NetworkUid = nav.NetworkUId;

            RawWallboxes = nav.Wallboxes;

            MemberRoleName = (MemberRole)Member.Role == MemberRole.Admin
                ? Localizator.Instance["Admin"]
                : Localizator.Instance["BaseMember"];

            IsBaseMember = (MemberRole)Member.Role == MemberRole.BaseMember;
            MemberFullname = Member.User.UserAttribute.Name + " " + Member.User.UserAttribute.Surname;

            // The RFID is fetched before the preload starts, and HasRfids is set once both steps
            // have run.
            Rfid = await _rfidService.GetUserNetworkRfid(NetworkUid, Member.User.Email, true);
            
            // Not awaited: the task is stored so the wallbox tab can await it later.
            StartPreLoadWallboxes();

            HasRfids = Rfid is not null;
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
    }

    private void StartPreLoadWallboxes()
    {
        // Offline, no preload is started and UsePreLoaded is not set, so GetUserNetworkWbList
        // takes its own path.
        if (IsOffline)
        {
            return;
        }

        WbUserLoadingTask = _networkService.GetMemberEvsesInNetworkByUid(NetworkUid, Member.User.Email);
        UsePreLoaded = true;
    }

    public override async Task NavigateBack()
    {
        // Removes the subscription before base navigation, both on the main thread.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            Unsubscribe();
            await base.NavigateBack();
        });
    }

    private async Task InnerDeleteMember()
    {
        try
        {
            SetBusy();
            // Busy is shown only while the email and maintenance record are fetched, and it is
            // cleared before any dialog.
            var userEmail = await _secureStorageHelper.GetCurrentUserEmailAsync();
            var maintenanceRemoteRes = await _maintenanceService.GetRemoteAsync(NetworkUid);
            SetNotBusy();

            // When a maintenance record exists, only the user whose email matches it may continue,
            // and even that user cannot remove themselves.
            if (maintenanceRemoteRes != null)
            {
                if (maintenanceRemoteRes.UserEmail != userEmail)
                {
                    //Api call error: You are not authorized to get the maintenance.
                    await DisplayAlert(Localizator.Instance["Warning"],
                        Localizator.Instance["Api_Error_27"],
                        Localizator.Instance["Ok"]);

                    return;
                }

                if (Member.User.Email == userEmail)
                {
                    //You cannot remove yourself while the network is in maintenance.
                    await DisplayAlert(Localizator.Instance["Warning"],
                        Localizator.Instance["NetworkInMaintenanceDeleteMySelf"],
                        Localizator.Instance["Ok"]);

                    return;
                }
            }

            // The message receives the member's email first and the network's display name second.
            var question = string.Format(Localizator.Instance["DoYouWantToExcludeMember"], Member.User.Email,
                Member.Network.NetworkAttributeDto.DisplayName);
            var answer = await DisplayAlert(Localizator.Instance["Info"],
                question, Localizator.Instance["Yes"], Localizator.Instance["No"]);

            if (!answer)
            {
                return;
            }

            SetBusy();
            await _networkService.RemoveMemberFromNetworkAsync(Member);

            // Unsubscribes before popping back with the member's network.
            Unsubscribe();
            await Pop(Member.Network);
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
        finally
        {
            SetNotBusy();
        }
    }

    private async Task<ObservableCollection<SelectableWallboxDto>> GetMyWallboxes()
    {
        try
        {
            // Returns null so Wallboxes stays null and the next tab selection tries again.
            if (RawWallboxes == null)
            {
                return null;
            }

            var myWbs = new ObservableCollection<SelectableWallboxDto>();

            // An empty wallbox list yields an empty collection without fetching the member's
            // EVSEs.
            if (!RawWallboxes.SafeAny())
            {
                return myWbs;
            }

            var wbList = await GetUserNetworkWbList();

            foreach (var wallboxDto in RawWallboxes)
            {
                // A wallbox is marked selected when its serial appears in the member's list; for
                // network wallboxes A, B and C and a member list holding B, only B is selected.
                myWbs.Add(new SelectableWallboxDto(wallboxDto.WallboxType, wallboxDto.SerialNumber,
                    wallboxDto.WallboxAttribute.WallboxName, Member.Network.NetworkAttributeDto.DisplayName,
                    wbList.Any(x => x.SerialNumber == wallboxDto.SerialNumber)));
            }

            return myWbs;
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
            return null;
        }
        finally
        {
            // Runs on every exit, clearing the busy state set in GetUserNetworkWbList and the
            // pull-to-refresh indicator.
            SetNotBusy();
            IsRefreshing = false;
        }
    }

    private async Task<IList<IWallboxDto>> GetUserNetworkWbList()
    {
        
        try
        {
            // Busy is shown only if the preload is still running; a failed preload rethrows here
            // and is caught in GetMyWallboxes.
            if (UsePreLoaded)
            {
                if (!WbUserLoadingTask.IsCompleted)
                {
                    SetBusy();
                }

                return await WbUserLoadingTask;
            }
            
            // Offline without a preload, an empty list leaves every wallbox unselected.
            if (IsOffline)
            {
                return new List<IWallboxDto>();
            }
            
            SetBusy();
            return await _networkService.GetMemberEvsesInNetworkByUid(NetworkUid, Member.User.Email);
        }
        finally
        {
            // Reset even on failure, so every later call fetches fresh data instead of reusing the
            // first task.
            UsePreLoaded = false;
        }
    }

    private async Task InnerChangeMemberType()
    {
        try
        {
            SetBusy();
            var userEmail = await _secureStorageHelper.GetCurrentUserEmailAsync();
            var maintenanceRemoteRes = await _maintenanceService.GetRemoteAsync(NetworkUid);
            // Busy is cleared before the alert; the catch clears it as well, since that path skips
            // this line.
            SetNotBusy();

            if (maintenanceRemoteRes != null)
            {
                // Only the user named in the maintenance record may change roles; with no record,
                // the flow continues.
                if (maintenanceRemoteRes.UserEmail != userEmail)
                {
                    //Api call error: You are not authorized to get the maintenance.
                    await DisplayAlert(Localizator.Instance["Warning"],
                        Localizator.Instance["Api_Error_27"],
                        Localizator.Instance["Ok"]);

                    return;
                }
            }
        }
        catch (Exception e)
        {
            SetNotBusy();
            await ManageExceptionAsync(e, true, true);
            return;
        }

        // Changing one's own role needs an extra confirmation before the role choice.
        var identityId = await _secureStorageHelper.GetCurrentUserIdentityIdAsync();
        if (identityId == Member.User.UserAttribute.IdentityId)
        {
            var changeMyTypeSure = await DisplayAlert(Localizator.Instance["ChangeMemberType"],
                Localizator.Instance["ChangeMyTypeSure"],
                Localizator.Instance["Yes"], Localizator.Instance["Back"]);

            if (!changeMyTypeSure)
            {
                return;
            }
        }

        var roleArray = new List<string>
        {
            Localizator.Instance["Admin"],
            Localizator.Instance["BaseMember"]
        };

        var selection = await DisplayActionSheet(Localizator.Instance["ChangeMemberType"],
            Localizator.Instance["Back"], null, roleArray.ToArray());

        // A dismissed sheet or the Back button cancels without any change.
        if (string.IsNullOrEmpty(selection) || selection == Localizator.Instance["Back"])
        {
            return;
        }

        // The sheet offers only two roles, so anything other than Admin maps to BaseMember.
        var role = selection == Localizator.Instance["Admin"] ? MemberRole.Admin : MemberRole.BaseMember;

        try
        {
            SetBusy();
            // Choosing the current role makes no service call.
            if (Member.Role != role)
            {
                // Member is replaced by the service's returned DTO, and the role label is rebuilt
                // from it.
                Member = await _networkService.ChangeMemberRoleInNetworkAsync(Member, role);

                MemberRoleName = (MemberRole)Member.Role == MemberRole.Admin
                    ? Localizator.Instance["Admin"]
                    : Localizator.Instance["BaseMember"];

                var identityId2 = await _secureStorageHelper.GetCurrentUserIdentityIdAsync();
                // If users changed their own role, the page unsubscribes and returns to the root
                // on the main thread.
                if (identityId2 == Member.User.UserAttribute.IdentityId)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        Unsubscribe();
                        await PopToRoot();
                    });
                }
            }
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
        finally
        {
            SetNotBusy();
        }
    }
}
