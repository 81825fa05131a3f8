/*
 * Drives the page that registers an RFID card on a network. OnNavigatedTo fills the owner picker,
 * with the anonymous choice first and member e-mails after it, and ticks every card-capable
 * wallbox. The serial is checked with the card service when the field loses focus, and again in
 * Save if it changed since the last check. The last result and the serial it belongs to are kept
 * together, so the same serial is not checked twice. Save goes on only for a new or an already
 * registered card, then creates it with either the ticked wallboxes or the owner's card-capable
 * wallboxes.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Helpers;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Network.User;

/// <summary>
/// Adds an RFID card to a network: serial (checked against the network and its members), name,
/// the member it belongs to, and for an anonymous card the wallboxes it opens.
/// </summary>
public partial class AddRfidViewModel : BaseViewModel
{
    /// <summary>
    /// Index 0 of NetworkUsers is the "no user" entry, which makes the card anonymous.
    /// </summary>
    private const int AnonymousIndex = 0;

    private readonly IRfidService _rfidService;
    private readonly INetworkService _networkService;
    private readonly ISecureStorageHelper _secureStorageHelper;

    /// <summary>
    /// Members passed in by the caller. Their e-mails follow the anonymous entry in NetworkUsers,
    /// and the list is also sent to the serial check.
    /// </summary>
    private IList<MemberDto> _members;
    private IList<IWallboxDto> _rfidWallboxes;
    private string[] _rfidDeviceProfiles;
    /// <summary>
    /// Result of the last serial check, valid only for _checkedSerial. Save checks again whenever
    /// SerialCode differs from that serial.
    /// </summary>
    private CheckRfidResult _checkResult;
    private string _checkedSerial;

    /// <summary>
    /// Set by the page to open the native user picker.
    /// </summary>
    public Action OnOpenUserRfidPicker { get; set; }

    [ObservableProperty] private NetworkDto _network;
    [ObservableProperty] private string _name;
    [ObservableProperty] private string _serialCode;
    [ObservableProperty] private bool _isRegistered;
    [ObservableProperty] private bool _hasToChoiceWb;
    [ObservableProperty] private ObservableCollection<string> _networkUsers = new();
    [ObservableProperty] private int _selectedIndex;
    [ObservableProperty] private string _selectedItemUserRfid;
    [ObservableProperty] private IEnumerable<SelectableWallboxDto> _selectedWallboxes;
    [ObservableProperty] private string _selectedWallboxesLabel;

    public AddRfidViewModel(ISendMessages sender, IConnectionService connectionService, IRfidService rfidService,
        INetworkService networkService, ISecureStorageHelper secureStorageHelper)
        : base(sender, connectionService)
    {
        _rfidService = rfidService;
        _networkService = networkService;
        _secureStorageHelper = secureStorageHelper;
    }

    public override async Task OnNavigatedTo(object parameters)
    {
        try
        {
            var dto = (AddRfidPageDto)parameters;
            Network = dto.Network;
            // Missing lists become empty ones, so the queries and the picker below still run with
            // no members or wallboxes.
            _members = (dto.Members ?? Enumerable.Empty<MemberDto>()).ToList();
            _rfidDeviceProfiles = dto.RfidDeviceProfiles ?? Array.Empty<string>();
            // Only wallboxes whose device profile accepts cards can be linked to one.
            _rfidWallboxes = (dto.Wallboxes ?? Enumerable.Empty<IWallboxDto>())
                .Where(SupportsRfid)
                .ToList();

            // Entry 0 is the localized no-user text and entry n is the e-mail of member n-1, so
            // two members give a picker with three entries.
            NetworkUsers = new ObservableCollection<string>(
                new[] { Localizator.Instance["NotUser"] }.Concat(_members.Select(x => x.User.Email)));
            SelectedIndex = AnonymousIndex;
            SelectedItemUserRfid = NetworkUsers[AnonymousIndex];

            // Every card-capable wallbox starts ticked. The pop-up can later replace this list.
            SelectedWallboxes = _rfidWallboxes
                .Select(x => new SelectableWallboxDto(x.WallboxType, x.SerialNumber, x.WallboxAttribute.WallboxName,
                    Network.NetworkAttributeDto.DisplayName, true))
                .ToList();
            SetSelectedWallboxesLabel();
            UpdateHasToChoiceWb();
        }
        catch (Exception e)
        {
            // forceReturn is passed here, unlike in the command handlers of this class.
            await ManageExceptionAsync(e, true, true, forceReturn: true);
        }
    }

    /// <summary>
    /// Generated hook of SelectedIndex. Choosing a member hides the wallbox choice, and choosing
    /// index 0 shows it again when card-capable wallboxes exist.
    /// </summary>
    partial void OnSelectedIndexChanged(int value)
    {
        UpdateHasToChoiceWb();
    }

    [RelayCommand]
    private void NameEntryUnfocus()
    {
        Name = Name?.Trim();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task RfidInfoAutocomplete()
    {
        // The value is normalized before the comparison, so " ab12 " becomes "AB12" and is not
        // checked again if "AB12" was the last serial checked.
        SerialCode = SerialCode?.Trim().ToUpperInvariant();
        if (string.IsNullOrWhiteSpace(SerialCode) || SerialCode == _checkedSerial || IsOffline)
            return;

        try
        {
            SetBusy();
            await CheckSerial();
            // Busy state is cleared before any warning alert is shown.
            SetNotBusy();
            await ShowCheckResult();
        }
        catch (Exception e)
        {
            SetNotBusy();
            await ManageExceptionAsync(e, true, true);
        }
    }

    [RelayCommand]
    private void OpenSelectAssociatedUserRfidPicker()
    {
        OnOpenUserRfidPicker?.Invoke();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenSelectWallboxesPopUp()
    {
        try
        {
            // A null result leaves the current ticks and label unchanged.
            var selectedWallboxes = await PushHelper.ShowSelectWbPopup(this, SelectWbPageDto.Create(SelectedWallboxes, Network));
            if (selectedWallboxes == null)
                return;

            SelectedWallboxes = selectedWallboxes;
            SetSelectedWallboxesLabel();
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Save()
    {
        try
        {
            if (ConnectionService.IsDisconnected())
                throw new ConnectivityException();

            SerialCode = SerialCode?.Trim().ToUpperInvariant();
            Name = Name?.Trim();
            if (string.IsNullOrWhiteSpace(SerialCode))
                throw new ValidationException(Localizator.Instance["AddSerialRfid"]);
            if (string.IsNullOrWhiteSpace(Name))
                throw new ValidationException(Localizator.Instance["RfidCardNamePlaceholder"]);

            SetBusy();
            // The serial may have been typed without leaving the field, so it is checked here too.
            if (SerialCode != _checkedSerial)
            {
                await CheckSerial();
            }

            // Duplicate, incompatible, generic-error and any other codes stop here, with the
            // matching alert where there is one, and nothing is created.
            if (_checkResult.ResultCode is not (RfidResultCode.NewRfid or RfidResultCode.IsRegistered))
            {
                SetNotBusy();
                await ShowCheckResult();
                return;
            }

            var associatedUser = AssociatedUserEmail();
            // The third value is the signed-in user's e-mail read from secure storage. The fourth
            // is empty for an anonymous card.
            var rfid = new RfidDto(SerialCode, Name, await _secureStorageHelper.GetCurrentUserEmailAsync(), associatedUser);
            await _rfidService.CreateRfid(Network.Uid, rfid, await GetEvsesToLink(associatedUser));
            SetNotBusy();

            // The network goes back to the previous page only after the card was created.
            await Pop(Network);
        }
        catch (Exception e)
        {
            SetNotBusy();
            await ManageExceptionAsync(e, true, true);
        }
    }

    private async Task CheckSerial()
    {
        _checkResult = await _rfidService.CheckRfid(SerialCode, Network.Uid, _members);
        _checkedSerial = SerialCode;

        // A card that is already known keeps its name and owner; only new cards are editable.
        IsRegistered = _checkResult.ResultCode == RfidResultCode.IsRegistered;
        if (!IsRegistered)
            return;

        Name = _checkResult.Rfid.Name;
        // IndexOf gives -1 for an owner not in the list, and the check below maps that to the
        // anonymous entry. A null owner is looked up as an empty string.
        var ownerIndex = NetworkUsers.IndexOf(_checkResult.Rfid.AssociatedUser ?? string.Empty);
        SelectedIndex = ownerIndex > 0 ? ownerIndex : AnonymousIndex;
        SelectedItemUserRfid = NetworkUsers[SelectedIndex];
    }

    private async Task ShowCheckResult()
    {
        // Codes without a key, such as NewRfid and IsRegistered, show no alert.
        var key = _checkResult.ResultCode switch
        {
            RfidResultCode.DuplicateError => "RfidDuplicated",
            RfidResultCode.CompatibilityError => "RfidIncompatible",
            RfidResultCode.GenericError => "TryAgainLater",
            _ => null
        };

        if (key != null)
        {
            await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance[key], Localizator.Instance["Ok"]);
        }
    }

    /// <summary>
    /// An anonymous card opens the wallboxes chosen here; a named card opens the wallboxes its
    /// member can use.
    /// </summary>
    private async Task<string[]> GetEvsesToLink(string associatedUser)
    {
        if (string.IsNullOrEmpty(associatedUser))
        {
            // Only ticked wallboxes are sent, so an anonymous card with nothing ticked is created
            // with an empty array.
            return SelectedWallboxes.Where(x => x.IsSelected).Select(x => x.SerialNumber).ToArray();
        }

        // For an owner, the pop-up selection is ignored. The member's wallboxes are read from the
        // network service and then filtered to card-capable ones.
        var memberWallboxes = await _networkService.GetMemberEvsesInNetworkByUid(Network.Uid, associatedUser);
        return memberWallboxes.Where(SupportsRfid).Select(x => x.SerialNumber).ToArray();
    }

    private string AssociatedUserEmail()
    {
        // Index 0 and any index outside the list give an empty string, which GetEvsesToLink treats
        // as anonymous.
        return SelectedIndex > AnonymousIndex && SelectedIndex < NetworkUsers.Count ? NetworkUsers[SelectedIndex] : string.Empty;
    }

    /// <summary>
    /// A wallbox qualifies when its serial contains any of the profile names. For example, profile
    /// "XY" matches serial "AB-XY-01". A null serial never qualifies.
    /// </summary>
    private bool SupportsRfid(IWallboxDto wallbox)
    {
        // Same rule as DeviceProfileService.WallboxSupportRfid: the serial holds the profile name.
        return wallbox.SerialNumber != null && _rfidDeviceProfiles.SafeAny(wallbox.SerialNumber.Contains);
    }

    private void UpdateHasToChoiceWb()
    {
        // True only while the anonymous entry is selected and SafeAny finds card-capable
        // wallboxes.
        HasToChoiceWb = SelectedIndex <= AnonymousIndex && _rfidWallboxes.SafeAny();
    }

    private void SetSelectedWallboxesLabel()
    {
        // Names of the ticked wallboxes are joined with a comma and no space. Nothing ticked gives
        // an empty label.
        SelectedWallboxesLabel = string.Join(',', SelectedWallboxes.Where(x => x.IsSelected).Select(x => x.WallboxName));
    }
}
