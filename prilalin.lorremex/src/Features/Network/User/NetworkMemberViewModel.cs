/*
 * Backs the page that lists a network's members and RFID cards in tabs. OnNavigatedTo takes the
 * members, cards, wallboxes and card profiles from the navigation parameters, sorts the members
 * and marks the signed-in user. The constructor subscribes to member and card events of the two
 * services, and each event reloads the matching list through the refresh commands. NavigateBack
 * removes those subscriptions. The wallboxes, members and profiles are handed on to the add and
 * detail pages.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.CustomEventArgs;
using prilalin.lorremex.services.Helpers;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Network.User;

/// <summary>
/// Members and RFID cards of one network, each in its own tab, with the pages that add or open
/// them.
/// </summary>
public partial class NetworkMemberViewModel : BaseViewModel
{
    private readonly INetworkService _networkService;
    private readonly IRfidService _rfidService;
    private readonly ISecureStorageHelper _secureStorageHelper;

    /// <summary>
    /// Kept from navigation so it can be passed to the add and detail pages.
    /// </summary>
    private IEnumerable<IWallboxDto> _wallboxes;
    private string[] _rfidDeviceProfiles;

    [ObservableProperty] private NetworkDto _network;
    [ObservableProperty] private ObservableCollection<NetworkMemberTabsDto> _tabs = new();
    [ObservableProperty] private int _selectedViewIndex;
    [ObservableProperty] private bool _isUsersSelected = true;
    [ObservableProperty] private bool _isRfidSelected;
    [ObservableProperty] private ObservableCollection<MemberNetworkDto> _networkMembers;
    [ObservableProperty] private ObservableCollection<RfidDto> _networkRfids;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private bool _isRfidRefreshing;

    public NetworkMemberViewModel(ISendMessages sender, IConnectionService connectionService,
        INetworkService networkService, IRfidService rfidService, ISecureStorageHelper secureStorageHelper)
        : base(sender, connectionService)
    {
        _networkService = networkService;
        _rfidService = rfidService;
        _secureStorageHelper = secureStorageHelper;

        // Adding, removing or re-roling a member and every card change reload the matching list.
        _networkService.OnNetworkMembersUpdated += NetworkMembersUpdatedEventHandler;
        // Role changes use the same handler as membership changes, so both reload the members
        // list.
        _networkService.OnNetworkMemberRoleUpdated += NetworkMembersUpdatedEventHandler;
        // These handlers stay attached until NavigateBack calls Unsubscribe.
        _rfidService.OnRfidInserted += RfidUpdatedEventHandler;
        _rfidService.OnRfidUpdated += RfidUpdatedEventHandler;
        _rfidService.OnRfidDeleted += RfidUpdatedEventHandler;
    }

    public override async Task OnNavigatedTo(object parameters)
    {
        try
        {
            var dto = (NetworkMemberPageDto)parameters;
            Network = dto.Network;
            _wallboxes = dto.Wallboxes ?? Enumerable.Empty<IWallboxDto>();
            _rfidDeviceProfiles = dto.RfidDeviceProfiles ?? Array.Empty<string>();

            // The cards tab is offered only when a wallbox of the network accepts cards.
            Tabs = new ObservableCollection<NetworkMemberTabsDto>
            {
                new(NetworkMemberTabsDto.EnumNetworkMemberTab.Members, Localizator.Instance["Users"], true)
            };
            if (dto.ShowRfid)
            {
                // Added unselected. The Members tab starts selected, which matches the initial
                // true of IsUsersSelected.
                Tabs.Add(new NetworkMemberTabsDto(NetworkMemberTabsDto.EnumNetworkMemberTab.Rfids, Localizator.Instance["RfidCards"], false));
            }

            NetworkMembers = await ToMemberItems(dto.Members ?? Enumerable.Empty<MemberDto>());
            NetworkRfids = new ObservableCollection<RfidDto>(dto.Rfids ?? Enumerable.Empty<RfidDto>());
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
    }

    public override async Task NavigateBack()
    {
        // Subscriptions are removed before leaving, so service events stop reloading this page's
        // lists.
        Unsubscribe();
        await base.NavigateBack();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private Task TabViewSelectedIndexChanged(int selectedViewIndex)
    {
        SelectedViewIndex = selectedViewIndex;
        for (var i = 0; i < Tabs.Count; i++)
        {
            // Only the tab at the chosen index stays marked selected.
            Tabs[i].IsSelected = i == selectedViewIndex;
        }

        // An index with no tab gives null here, which counts as the users tab. With tabs [Members,
        // Rfids], index 1 selects cards, while index 0 or 5 selects users.
        IsUsersSelected = Tabs.ElementAtOrDefault(selectedViewIndex)?.Idx != NetworkMemberTabsDto.EnumNetworkMemberTab.Rfids;
        IsRfidSelected = !IsUsersSelected;
        return Task.CompletedTask;
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task RefreshMemberList()
    {
        try
        {
            await InnerRefreshMembers();
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
        finally
        {
            // Reset in finally, so the refresh indicator stops after a failure too.
            IsRefreshing = false;
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task RefreshRfidList()
    {
        try
        {
            await InnerRefreshRfids();
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
        finally
        {
            IsRfidRefreshing = false;
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenAddMemberToNetworkPage()
    {
        if (!await CheckIsConnectedWithRetryAlert(Localizator.Instance["InternetRequired"]))
            return;

        await PushHelper.PushNewNetworkMemberPage(this, NewNetworkMemberPageDto.Create(Network, _wallboxes));
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenAddRfidToNetworkPage()
    {
        if (!await CheckIsConnectedWithRetryAlert(Localizator.Instance["RfidCardOnline"]))
            return;

        // The add page receives the members currently shown, not a freshly loaded list, plus the
        // profiles it uses to filter wallboxes.
        await PushHelper.PushAddRfidPage(this, AddRfidPageDto.Create(Network, _wallboxes,
            NetworkMembers.Select(x => x.MemberDto).ToList(), _rfidDeviceProfiles));
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenMemberDetailPage(MemberDto member)
    {
        if (member == null)
            return;

        await PushHelper.PushNetworkMemberDetailPage(this, NetworkMemberDetailPageDto.Create(member, _wallboxes, Network.Uid));
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenRfidDetailPage(RfidDto rfid)
    {
        if (rfid == null)
            return;

        // The flag after the card is true when it is the only card in the shown list.
        await PushHelper.PushRfidDetailsPage(this, RfidDetailsPageDto.Create(Network,
            NetworkMembers.Select(x => x.MemberDto).ToList(), _wallboxes, rfid, NetworkRfids.Count == 1,
            _rfidDeviceProfiles));
    }

    private async Task InnerRefreshMembers()
    {
        // Offline the list comes from the cache filled by the last online load.
        var members = await _networkService.GetAllMembersInNetworkAsync(Network, true);
        NetworkMembers = await ToMemberItems(members);
    }

    private async Task InnerRefreshRfids()
    {
        NetworkRfids = new ObservableCollection<RfidDto>(await _rfidService.GetNetworkRfids(Network.Uid, true));
    }

    /// <summary>
    /// Example: an admin with e-mail z and members a and c come out in the order z, a, c.
    /// </summary>
    private async Task<ObservableCollection<MemberNetworkDto>> ToMemberItems(IEnumerable<MemberDto> members)
    {
        // The signed-in e-mail is read once per rebuild and compared ignoring case.
        var email = await _secureStorageHelper.GetCurrentUserEmailAsync();
        // Admins first, then by e-mail, with the signed-in user marked as such.
        return new ObservableCollection<MemberNetworkDto>(members
            .OrderBy(x => x.Role == MemberRole.Admin ? 0 : 1)
            .ThenBy(x => x.User.Email)
            .Select(x => new MemberNetworkDto(x, string.Equals(x.User.Email, email, StringComparison.OrdinalIgnoreCase))));
    }

    /// <summary>
    /// Async void event handlers: every exception is handled here.
    /// </summary>
    private async void NetworkMembersUpdatedEventHandler(object sender, StringEventArgs e)
    {
        // Events for other networks are ignored. The event value is compared with this network's
        // Uid.
        if (e.Value != Network?.Uid)
            return;

        await RefreshMemberList();
    }

    private async void RfidUpdatedEventHandler(object sender, EventArgs e)
    {
        if (Network == null)
            return;

        // The handler does not read the event data, so once a network is set, a card change
        // anywhere reloads this network's cards.
        await RefreshRfidList();
    }

    private void Unsubscribe()
    {
        // Each removal matches one subscription made in the constructor.
        _networkService.OnNetworkMembersUpdated -= NetworkMembersUpdatedEventHandler;
        _networkService.OnNetworkMemberRoleUpdated -= NetworkMembersUpdatedEventHandler;
        _rfidService.OnRfidInserted -= RfidUpdatedEventHandler;
        _rfidService.OnRfidUpdated -= RfidUpdatedEventHandler;
        _rfidService.OnRfidDeleted -= RfidUpdatedEventHandler;
    }
}
