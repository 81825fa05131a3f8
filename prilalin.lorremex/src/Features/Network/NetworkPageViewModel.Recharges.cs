/*
 * Fills the recharges tab in pages of eight sessions, asking the telemetry service for one more
 * than it shows so it can tell whether an older page exists. The shown list lives in
 * SelectableTransactions and is rebuilt by ShowTransactions, which also moves _chargesEndTs back
 * to just before the oldest shown session; LoadMoreCharges then continues from that point. Filters
 * are built by GetDefaultFilters, applied through ReloadFilters into filter mode, and removed by
 * going back to LoadTransactionTab with force. Selection mode lets the user tick sessions, which
 * ShareTransactions turns into a CSV report written to the cache directory and handed to the share
 * sheet.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Telemetry;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.Resources.Helpers;
using prilalin.lorremex.services.Services;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;

namespace prilalin.lorremex.Features.Network;

/// <summary>
/// Recharges tab of the network page: the sessions of every wallbox of the network, paged,
/// filtered and exported as RechargesViewModel does for one wallbox, on the network calls of
/// the telemetry service.
/// </summary>
public partial class NetworkViewModel
{
    /// <summary>
    /// Sessions shown per page; every request asks for one more than this.
    /// </summary>
    private const int ChargesShownItemsLimit = 8;
    /// <summary>
    /// The unfiltered list looks back at most this many days from the moment the tab was loaded or
    /// refreshed.
    /// </summary>
    private const int CheckChargesUpToDaysAgo = 365;

    private readonly ITelemetryService _telemetryService;
    private readonly IReportService _reportService;

    /// <summary>
    /// Upper bound, in Unix milliseconds, of the next request; set to now by
    /// SetChargesSearchTimespan and moved back by ShowTransactions.
    /// </summary>
    private long _chargesEndTs;
    /// <summary>
    /// Lower bound of unfiltered requests; only SetChargesSearchTimespan sets it, so Load more
    /// never looks past the 365-day window.
    /// </summary>
    private long _chargesStartTs;
    /// <summary>
    /// Filled once by GetDefaultFilters and sent with every filtered request.
    /// </summary>
    private string _userEmail;

    [ObservableProperty] private bool _isRefreshingTransactionsList;
    [ObservableProperty] private string _selectDeselectAllText;

    /// <summary>
    /// Selection mode hides Load more and swaps the export button for the download one, so those
    /// properties are raised with it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanLoadMore), nameof(IsExportVisible), nameof(IsDownloadVisible))]
    private bool _isSelectionMode;

    [ObservableProperty] private bool _allSelected;
    [ObservableProperty] private bool _areRechargesLoaded;
    [ObservableProperty] private ChargesTransactionFilters _filters;
    /// <summary>
    /// CanLoadMore depends on this too, so a new page can hide or show the button.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CanLoadMore))] private bool _showLoadMoreChargesButton;
    [ObservableProperty] private ObservableCollection<SelectableChargesTransactionDto> _selectableTransactions = new();
    [ObservableProperty] private bool _isFilterMode;
    [ObservableProperty] private bool _myTransactionsListHasElements;

    /// <summary>
    /// A new list on every read, in the order of SelectableTransactions; ShowTransactions takes its
    /// last element as the oldest session.
    /// </summary>
    public List<ChargesTransactionDto> Transactions => SelectableTransactions.Select(x => x.Transaction).ToList();
    public bool CanLoadMore => ShowLoadMoreChargesButton && !IsSelectionMode;
    public bool IsExportVisible => IsRechargesSelected && !IsSelectionMode;
    public bool IsDownloadVisible => IsRechargesSelected && IsSelectionMode;

    /// <summary>
    /// The generated setter calls this only when the value actually changes, so the tick of every
    /// shown session and the button text follow the toggle.
    /// </summary>
    partial void OnAllSelectedChanged(bool value)
    {
        SelectDeselectAllText = value ? Localizator.Instance["UnselectAll"] : Localizator.Instance["SelectAll"];
        foreach (var transaction in SelectableTransactions)
        {
            transaction.IsSelected = value;
        }
    }

    [RelayCommand]
    private void StartSelection()
    {
        // Selection only makes sense on a list with sessions.
        if (!IsRechargesSelected || !MyTransactionsListHasElements)
            return;

        // Setting AllSelected to false does nothing when it is already false, which is why the
        // text is set explicitly below.
        IsSelectionMode = true;
        AllSelected = false;
        SelectDeselectAllText = Localizator.Instance["SelectAll"];
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task UndoSelection()
    {
        await UndoSelectionAsync();
    }

    /// <summary>
    /// Synchronous work wrapped in a Task so that the command, the share flow and the tab switch
    /// can all await the same reset.
    /// </summary>
    private Task UndoSelectionAsync()
    {
        // Each tick is cleared directly because AllSelected may already be false, and then its
        // change handler would not run.
        IsSelectionMode = false;
        AllSelected = false;
        SelectDeselectAllText = Localizator.Instance["SelectAll"];
        foreach (var transaction in SelectableTransactions)
        {
            transaction.IsSelected = false;
        }

        return Task.CompletedTask;
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenFilterPopup()
    {
        try
        {
            // Defaults are built here when the popup is opened before the tab has loaded any
            // filters.
            Filters ??= await GetDefaultFilters();
            // The popup is told whether a filter is shown, which selection mode hides.
            Filters.IsFiltered = IsFilterMode && !IsSelectionMode;
            var result = await PushHelper.ShowTelemetryFilterPopup(this, Filters);
            // A null result means the popup closed without applying anything, so the list is left
            // as it is.
            if (result == null)
                return;

            // The busy state covers only the reload, not the time the popup is open.
            SetBusy();
            await ReloadFilters(result);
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
    private async Task ClearFilter()
    {
        try
        {
            SetBusy();
            // IsRemoved makes ReloadFilters reset this filter and reload the plain list from now.
            Filters.IsRemoved = true;
            await ReloadFilters(Filters);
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
    private async Task RefreshTransactionsList()
    {
        try
        {
            // A filtered list stays as it is; pull-to-refresh only reloads the plain list.
            if (!IsFilterMode)
            {
                // A forced load resets the time window, the filters and the selection before
                // fetching the newest page.
                await LoadTransactionTab(true);
            }
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
        finally
        {
            // Stops the pull-to-refresh spinner even when filter mode skips the reload or the load
            // throws.
            IsRefreshingTransactionsList = false;
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task LoadMoreCharges()
    {
        try
        {
            SetBusy();
            // In filter mode the next page keeps the filter's start date and ends at
            // _chargesEndTs; otherwise the 365-day window is used with the same end.
            var newTransactions = IsFilterMode
                ? await GetFilteredTransactions(Filters, ((DateTimeOffset)Filters.Start).ToUnixTimeMilliseconds(), _chargesEndTs)
                : await GetTransactions();

            // The new page joins the shown sessions, newest first; selections are not kept.
            ShowTransactions(newTransactions.Concat(Transactions).OrderByDescending(x => x.StartDate));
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
    private async Task ShareTransactions()
    {
        try
        {
            // Only ticked sessions are exported; with none ticked the command does nothing.
            var transactions = SelectableTransactions.Where(x => x.IsSelected).Select(x => x.Transaction).ToList();
            if (!transactions.Any())
                return;

            SetBusy();
            var report = await _reportService.GenerateReportFromRechargeSessions(transactions, Utilities.GetReportInfoLoc());

            // The culture-formatted timestamp loses spaces and slashes to make a file name.
            var fileTitle = $"{Localizator.Instance["ReportTitle"]}_{DateTime.Now.ToString(PrilalinSettings.CurrentCulture).Replace(' ', '_').Replace('/', '_').Replace(':', '_')}.csv";
            // The report is written to the app cache directory so the share sheet can read it from
            // a path.
            var filePath = Path.Combine(FileSystem.CacheDirectory, fileTitle);
            await File.WriteAllBytesAsync(filePath, report);
            // The busy state is cleared before the share sheet opens so it does not cover it;
            // finally clears it again on every path.
            SetNotBusy();

            await Share.RequestAsync(new ShareFileRequest
            {
                Title = fileTitle,
                File = new ShareFile(filePath)
            });

            // The selection ends only after the share request returns.
            await UndoSelectionAsync();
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
    private async Task OpenDeliveryDetails(SelectableChargesTransactionDto dto)
    {
        if (dto == null)
            return;

        // In selection mode a tap ticks the session instead of opening it.
        if (IsSelectionMode)
        {
            dto.IsSelected = !dto.IsSelected;
            return;
        }

        // Upper-cased in place on the shown session's object, so the list keeps the upper-cased
        // serial after returning from the chart.
        dto.Transaction.RfidSerialNumber = dto.Transaction.RfidSerialNumber?.ToUpper();
        await PushHelper.PushTelemetryChartPage(this, dto.Transaction);
    }

    /// <summary>
    /// Loads the newest sessions once; force reloads them from now, as refresh and a cleared
    /// filter do.
    /// </summary>
    private async Task LoadTransactionTab(bool force = false)
    {
        // Offline nothing is loaded and AreRechargesLoaded stays false, so the next visit to the
        // tab tries again; without force a second visit keeps the current list.
        if (IsOffline || (AreRechargesLoaded && !force))
            return;

        // The window is reset first because GetTransactions reads both bounds.
        SetChargesSearchTimespan();
        // Fresh defaults replace any earlier filter choices.
        Filters = await GetDefaultFilters();
        IsFilterMode = false;
        // The list is about to be replaced, so any selection on the old one is dropped.
        await UndoSelectionAsync();
        ShowTransactions(await GetTransactions());
        AreRechargesLoaded = true;
    }

    private async Task ReloadFilters(ChargesTransactionFilters filters)
    {
        // The popup's instance becomes the current filter.
        Filters = filters;

        // The flags are reset on this instance, then LoadTransactionTab replaces Filters with new
        // defaults anyway.
        if (Filters.IsRemoved)
        {
            Filters.IsRemoved = false;
            Filters.Active = false;
            await LoadTransactionTab(true);
            return;
        }

        // An inactive filter leaves the current list and mode untouched.
        if (!Filters.Active)
            return;

        IsFilterMode = true;
        // The filter's own dates bound the first page; the DateTime casts take their offset from
        // each value's Kind.
        ShowTransactions(await GetFilteredTransactions(Filters, ((DateTimeOffset)Filters.Start).ToUnixTimeMilliseconds(),
            ((DateTimeOffset)Filters.End).ToUnixTimeMilliseconds()));
    }

    private void ShowTransactions(IEnumerable<ChargesTransactionDto> transactions)
    {
        // A new collection instead of edits in place, so every session starts unticked and
        // bindings see the whole new list.
        SelectableTransactions = new ObservableCollection<SelectableChargesTransactionDto>(
            transactions.Select(x => new SelectableChargesTransactionDto { Transaction = x, IsSelected = false }));
        // On an empty result _chargesEndTs is kept, so the next Load more uses the previous end
        // again.
        MyTransactionsListHasElements = SelectableTransactions.Any();
        // Example: an oldest session dated 1,700,000,000,000 ms sets the next end to
        // 1,699,999,999,999.
        if (MyTransactionsListHasElements)
        {
            // The next page ends 1 ms before the oldest shown session.
            _chargesEndTs = ((DateTimeOffset)Transactions.Last().TelemetryDate).ToUnixTimeMilliseconds() - 1;
        }
    }

    private void SetChargesSearchTimespan()
    {
        // Both bounds come from separate reads of DateTime.Now, so they can differ by a few ticks
        // beyond exactly 365 days.
        _chargesEndTs = ((DateTimeOffset)DateTime.Now).ToUnixTimeMilliseconds();
        _chargesStartTs = ((DateTimeOffset)DateTime.Now.AddDays(-CheckChargesUpToDaysAgo)).ToUnixTimeMilliseconds();
    }

    private async Task<List<ChargesTransactionDto>> GetTransactions()
    {
        // One more than the page size is asked for: getting it means an older page exists.
        var charges = (await _telemetryService.GetNetworkChargesTransactions(NetworkDto.Uid, _chargesStartTs, _chargesEndTs,
            ChargesShownItemsLimit + 1)).ToList();
        // Set as a side effect, so the button follows whichever fetch ran last.
        ShowLoadMoreChargesButton = charges.Count > ChargesShownItemsLimit;
        return Localize(charges.Take(ChargesShownItemsLimit));
    }

    private async Task<List<ChargesTransactionDto>> GetFilteredTransactions(ChargesTransactionFilters filters, long startTs, long endTs)
    {
        // Unset selections become empty arrays; the user's email and the page size plus one are
        // always sent.
        var filter = new NetworkTelemetryFilterDto(
            (filters.WallboxSelected ?? new List<SelectableWallboxDto>()).Select(x => x.SerialNumber).ToArray(),
            (filters.TransactionUserSelected ?? new List<SelectableTransactionUserDto>()).Select(x => x.Email).ToArray(),
            _userEmail,
            filters.NotAuthenticatedTransaction,
            startTs,
            endTs,
            ChargesShownItemsLimit + 1,
            (filters.RfidsSelected ?? new List<SelectableRfidDto>()).Select(x => x.Rfid.SerialNumber).ToArray());

        var charges = (await _telemetryService.GetNetworkChargesTransactionsFiltered(NetworkDto.Uid, filter)).ToList();
        // Same one-extra rule as the unfiltered fetch.
        ShowLoadMoreChargesButton = charges.Count > ChargesShownItemsLimit;
        return Localize(charges.Take(ChargesShownItemsLimit));
    }

    /// <summary>
    /// Filters offer the network's wallboxes; admins also filter by member and by every card of
    /// the network, other users by their own card.
    /// </summary>
    private async Task<ChargesTransactionFilters> GetDefaultFilters()
    {
        // Read from secure storage only on the first call and cached for later filtered requests.
        _userEmail ??= await _secureStorageHelper.GetCurrentUserEmailAsync();

        // Non-admins get an empty member list, matching UserEnabled being false below.
        var users = IsAdmin
            ? (await _networkService.GetAllMembersInNetworkAsync(NetworkDto, true)).Select(x => new SelectableTransactionUserDto
            {
                FullName = $"{x.User.UserAttribute?.Name} {x.User.UserAttribute?.Surname}".Trim(),
                Email = x.User.Email,
                IsSelected = false
            }).ToList()
            : new List<SelectableTransactionUserDto>();

        IEnumerable<RfidDto> rfids;
        if (IsAdmin)
        {
            // Admins can filter by every card of the network.
            rfids = await _rfidService.GetNetworkRfids(NetworkDto.Uid, true);
        }
        else
        {
            var rfid = await _rfidService.GetUserNetworkRfid(NetworkDto.Uid, _userEmail, true);
            // A user without a card of the network gets no card entries, which disables the card
            // filter.
            rfids = rfid != null ? new[] { rfid } : Enumerable.Empty<RfidDto>();
        }

        var selectableRfids = rfids.Select(x => new SelectableRfidDto { Rfid = x, IsSelected = false }).ToList();

        // Start and End both begin at now, and the wallbox and card filters are enabled only when
        // they have entries.
        return new ChargesTransactionFilters
        {
            DateEnabled = true,
            WallboxEnabled = AllWallboxes.Any(),
            SelectableWallboxesDataSource = new ObservableCollection<SelectableWallboxDto>(AllWallboxes.Select(x =>
                new SelectableWallboxDto(x.WallboxType, x.SerialNumber, x.WallboxAttribute.WallboxName,
                    NetworkDto.NetworkAttributeDto.DisplayName, false))),
            UserEnabled = IsAdmin,
            SelectableTransactionUserDataSource = new ObservableCollection<SelectableTransactionUserDto>(users),
            RfidEnabled = selectableRfids.Any(),
            SelectableRfidsDataSource = new ObservableCollection<SelectableRfidDto>(selectableRfids),
            Start = DateTime.Now,
            End = DateTime.Now
        };
    }

    /// <summary>
    /// The texts of each session's authentication and type; the user's sessions tab uses it too.
    /// </summary>
    internal static List<ChargesTransactionDto> Localize(IEnumerable<ChargesTransactionDto> transactions)
    {
        // Materialized once so the edits below land on the objects that are returned; the input
        // objects themselves are changed.
        var list = transactions.ToList();
        foreach (var x in list)
        {
            // Unknown authentication values keep whatever text they already had.
            x.AuthenticationStatusString = x.AuthenticationStatus switch
            {
                AuthenticationStatus.Unknown => Localizator.Instance["SessionsNoAuth"],
                AuthenticationStatus.Me => Localizator.Instance["SessionsMySession"],
                AuthenticationStatus.SomeoneElse => Localizator.Instance["SessionsAuthByOther"],
                _ => x.AuthenticationStatusString
            };

            // Unlisted session types get a null text, unlike the authentication text above.
            x.SessionTypeString = x.SessionType switch
            {
                SessionType.SessionTypeUnknown => Localizator.Instance["SessionsNoAuth"],
                SessionType.SessionTypeAuthWithApp => Localizator.Instance["SessionTypeAuthWithApp"],
                SessionType.SessionTypeKey => Localizator.Instance["SessionTypeKey"],
                SessionType.SessionTypeRFID => Localizator.Instance["SessionTypeRFID"],
                SessionType.SessionTypeAuthWithRFID => Localizator.Instance["SessionTypeAuthWithRFID"],
                SessionType.SessionTypeAutostartOn => Localizator.Instance["SessionTypeAutostartOn"],
                SessionType.SessionTypeObsoleteApp => Localizator.Instance["SessionTypeObsoleteApp"],
                _ => null
            };
            // Sessions of a network or of a user come from several wallboxes, so each row names its own.
            x.EvseInfoBoxEvseNameVisible = true;
        }

        // The same objects that came in, now with their texts set.
        return list;
    }
}
