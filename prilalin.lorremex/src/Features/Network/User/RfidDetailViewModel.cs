/*
 * Backs the page for one RFID card of a network. OnNavigatedTo keeps the network, the members and
 * the card-capable wallboxes, then fills the owner labels. The wallbox list and its ticks are read
 * from the card service the first time that tab opens. Renaming goes through a popup, changing the
 * owner through an action sheet and deleting through a confirmation, and each first checks for a
 * connection. Owner changes and wallbox toggles keep local state in line with what the server
 * accepted.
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
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Network.User;

/// <summary>
/// One RFID card of a network: details tab (rename, owner, delete) and wallboxes tab (the
/// wallboxes an anonymous card opens).
/// </summary>
public partial class RfidDetailViewModel : BaseViewModel
{
    /// <summary>
    /// These indices must match the order of the tabs in the page.
    /// </summary>
    private const int DetailTab = 0;
    private const int WallboxesTab = 1;

    private readonly IRfidService _rfidService;

    /// <summary>
    /// Network, members and filtered wallboxes come from navigation and are not reloaded while the
    /// page is open.
    /// </summary>
    private NetworkDto _network;
    private IList<MemberDto> _members;
    private IList<IWallboxDto> _rfidWallboxes;

    [ObservableProperty] private RfidDto _rfidDto;
    [ObservableProperty] private string _rfidOwner;
    [ObservableProperty] private string _associateUserLabel;
    [ObservableProperty] private bool _isAnonymousRfid;
    /// <summary>
    /// Null until the first successful load. The tab handler and the owner change use null to tell
    /// whether a load has happened.
    /// </summary>
    [ObservableProperty] private ObservableCollection<SelectableWallboxDto> _wallboxes;
    [ObservableProperty] private int _selectedViewIndex;

    public RfidDetailViewModel(ISendMessages sender, IConnectionService connectionService, IRfidService rfidService)
        : base(sender, connectionService)
    {
        _rfidService = rfidService;
    }

    public override async Task OnNavigatedTo(object parameters)
    {
        try
        {
            var dto = (RfidDetailsPageDto)parameters;
            _network = dto.Network;
            _members = (dto.Members ?? Enumerable.Empty<MemberDto>()).ToList();
            // The profiles serve only the filter below, where a wallbox qualifies when its serial
            // contains a profile name and a null serial never does.
            var profiles = dto.RfidDeviceProfiles ?? Array.Empty<string>();
            // Only wallboxes whose device profile accepts cards can be linked to one.
            _rfidWallboxes = (dto.Wallboxes ?? Enumerable.Empty<IWallboxDto>())
                .Where(x => x.SerialNumber != null && profiles.SafeAny(x.SerialNumber.Contains))
                .ToList();

            SelectedViewIndex = DetailTab;
            RfidDto = dto.Rfid;
            SetOwnerLabels();
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true, forceReturn: true);
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task TabViewSelectedIndexChanged(int selectedViewIndex)
    {
        SelectedViewIndex = selectedViewIndex;
        // The wallboxes are fetched the first time their tab is opened.
        if (selectedViewIndex == WallboxesTab && Wallboxes == null)
        {
            // If the load returns early while offline or fails, Wallboxes stays null and the next
            // visit to the tab tries again.
            await LoadWallboxes();
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task ChangeName()
    {
        if (!await IsOnline())
            return;

        // The popup returns the renamed card, or null when it is closed without saving.
        var renamed = await PushHelper.ShowChangeRfidNamePopup(this, RfidDto, _network);
        if (renamed != null)
        {
            RfidDto = renamed;
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task ChangeAssociatedUser()
    {
        if (!await IsOnline())
            return;

        var noUser = Localizator.Instance["NotUser"];
        // The first choice is the localized no-user text, followed by the member e-mails.
        var choices = new[] { noUser }.Concat(_members.Select(x => x.User.Email)).ToArray();
        var selection = await DisplayActionSheet(Localizator.Instance["AssociatedUserRfid"],
            Localizator.Instance["Back"], null, choices);

        // A dismissed sheet, Back, or the owner already set changes nothing.
        if (string.IsNullOrEmpty(selection) || selection == Localizator.Instance["Back"])
            return;

        // Picking the no-user text maps to an empty owner, and a null current owner counts as
        // empty. An anonymous card given no-user again is therefore left as it is.
        var associatedUser = selection == noUser ? string.Empty : selection;
        if (associatedUser == (RfidDto.AssociatedUser ?? string.Empty))
            return;

        try
        {
            SetBusy();
            // The copy is sent first. The shown card is changed only after the service call
            // returns.
            var updated = RfidDto.DeepCopy();
            updated.AssociatedUser = associatedUser;
            await _rfidService.UpdateRfid(updated, _network.Uid);

            RfidDto.AssociatedUser = associatedUser;
            // Labels are recomputed from the card's Type and its new owner.
            SetOwnerLabels();
            // The wallboxes a card opens follow its owner, so they are read again.
            if (Wallboxes != null)
            {
                await LoadWallboxes();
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

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task DeleteRfid()
    {
        if (!await IsOnline())
            return;

        // The confirmation text takes the card name as the first placeholder and the serial as the
        // second.
        var question = string.Format(Localizator.Instance["DeleteRfidConfirmation"], RfidDto.Name, RfidDto.SerialNumber);
        if (!await DisplayAlert(Localizator.Instance["DeleteRfidCard"], question,
                Localizator.Instance["Yes"], Localizator.Instance["No"]))
            return;

        try
        {
            SetBusy();
            await _rfidService.DeleteRfid(RfidDto.SerialNumber, _network.Uid);
            SetNotBusy();
            // The network is returned to the previous page after the deletion.
            await Pop(_network);
        }
        catch (Exception e)
        {
            SetNotBusy();
            await ManageExceptionAsync(e, true, true);
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task SelectWallbox(SelectableWallboxDto item)
    {
        // Only anonymous cards choose their wallboxes; a named card follows its owner.
        if (item == null || !IsAnonymousRfid)
            return;

        if (!await IsOnline())
            return;

        try
        {
            SetBusy();
            // The selection flips first; the call below follows the new state.
            item.IsSelected = !item.IsSelected;
            // Example: tapping an unticked wallbox ticks it and adds it to the card. If the call
            // throws, the catch unticks it again.
            if (item.IsSelected)
            {
                await _rfidService.AddEvseToRfid(RfidDto.SerialNumber, item.SerialNumber);
            }
            else
            {
                await _rfidService.RemoveWallboxFromRfid(RfidDto.SerialNumber, item.SerialNumber);
            }
        }
        catch (Exception e)
        {
            // The tick goes back to what the server still holds.
            item.IsSelected = !item.IsSelected;
            await ManageExceptionAsync(e, true, true);
        }
        finally
        {
            SetNotBusy();
        }
    }

    private async Task LoadWallboxes()
    {
        if (IsOffline)
            return;

        try
        {
            SetBusy();
            var linked = await _rfidService.GetRfidWallboxes(RfidDto.SerialNumber, _network.Uid);
            // Each card-capable wallbox is listed and ticked when its serial is among those the
            // service returns for the card.
            Wallboxes = new ObservableCollection<SelectableWallboxDto>(_rfidWallboxes.Select(x =>
                new SelectableWallboxDto(x.WallboxType, x.SerialNumber, x.WallboxAttribute.WallboxName,
                    _network.NetworkAttributeDto.DisplayName, linked.Contains(x.SerialNumber))));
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

    private void SetOwnerLabels()
    {
        IsAnonymousRfid = RfidDto.Type == RFIDType.Anonymous;
        // Owner lookup ignores case. No matching member leaves the full name empty.
        var owner = _members.FirstOrDefault(x => string.Equals(x.User.Email, RfidDto.AssociatedUser, StringComparison.OrdinalIgnoreCase));
        var fullName = owner == null ? string.Empty : $"{owner.User.UserAttribute?.Name} {owner.User.UserAttribute?.Surname}".Trim();
        // When no name can be built, for example a member with no name fields or an owner who is
        // not a member, the e-mail is shown instead.
        RfidOwner = string.IsNullOrEmpty(fullName) ? RfidDto.AssociatedUser : fullName;
        AssociateUserLabel = IsAnonymousRfid ? Localizator.Instance["NotUser"] : RfidDto.AssociatedUser;
    }

    private async Task<bool> IsOnline()
    {
        // Offline, a warning is shown and false makes the caller stop.
        if (!IsOffline)
            return true;

        await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["RfidCardOnline"], Localizator.Instance["Ok"]);
        return false;
    }
}
