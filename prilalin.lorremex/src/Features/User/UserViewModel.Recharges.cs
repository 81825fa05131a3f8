using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Telemetry;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.Resources.Helpers;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;

namespace prilalin.lorremex.Features.User;

/// <summary>
/// The sessions tab: the user's recharge sessions over every wallbox, a page of eight at a time
/// with "load more", the date / wallbox / RFID filter, and the selection exported as CSV. The
/// paging, filter and selection follow the wallbox's RechargesViewModel, with the user's
/// sessions endpoint instead of the wallbox's.
/// </summary>
public partial class UserViewModel
{
    private readonly int _chargesShownItemsLimit = 8;
    private readonly int _checkChargesUpToDaysAgo = 365;
    private long _chargesEndTs;
    private long _chargesStartTs;
    private bool _isLoadingRecharges;

    // What the filter offers (the user's wallboxes and RFID cards); read once, on the first load.
    private List<SelectableWallboxDto> _filterWallboxes;
    private List<SelectableRfidDto> _filterRfids;

    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private string _selectDeselectAllText;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFilterModeWithoutSelection), nameof(CanLoadMore), nameof(IsExportVisible), nameof(IsDownloadVisible))]
    private bool _isSelectionMode;

    [ObservableProperty] private bool _allSelected;
    [ObservableProperty] private bool _areRechargesLoaded;
    [ObservableProperty] private ChargesTransactionFilters _filters;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CanLoadMore))] private bool _showLoadMoreChargesButton;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Transactions))]
    private ObservableCollection<SelectableChargesTransactionDto> _selectableTransactions = new();

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsFilterModeWithoutSelection))] private bool _isFilterMode;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsExportVisible))] private bool _myTransactionsListHasElements;

    public List<ChargesTransactionDto> Transactions => SelectableTransactions.Select(x => x.Transaction).ToList();

    public bool IsFilterModeWithoutSelection => IsFilterMode && !IsSelectionMode;
    public bool CanLoadMore => ShowLoadMoreChargesButton && !IsSelectionMode;
    public bool IsExportVisible => IsTransactionSelected && !IsSelectionMode && MyTransactionsListHasElements;
    public bool IsDownloadVisible => IsTransactionSelected && IsSelectionMode;

    partial void OnAllSelectedChanged(bool value)
    {
        SelectDeselectAllText = value ? Localizator.Instance["UnselectAll"] : Localizator.Instance["SelectAll"];
        foreach (var item in SelectableTransactions)
        {
            item.IsSelected = value;
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private Task StartSelection()
    {
        if (MyTransactionsListHasElements)
        {
            AllSelected = false;
            IsSelectionMode = true;
        }

        return Task.CompletedTask;
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task UndoSelection()
    {
        await UndoSelectionAsync();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task ShareTransactions()
    {
        await ShareTransactionsAsync();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenFilterPopup()
    {
        try
        {
            if (IsOffline)
            {
                return;
            }

            Filters ??= await GetDefaultFiltersAsync();
            // The popup is told whether a filter is applied; in selection mode the filter is not
            // shown as applied.
            Filters.IsFiltered = IsFilterModeWithoutSelection;
            var result = await PushHelper.ShowTelemetryFilterPopup(this, Filters);
            if (result != null)
            {
                SetBusy();
                await ReloadFilters(result);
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
    private async Task ClearFilter()
    {
        if (Filters == null)
        {
            return;
        }

        try
        {
            SetBusy();
            Filters.IsRemoved = true;
            await ReloadFilters(Filters);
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
            SetBusy();
            // A filtered list stays as it is; the filter's own range decides what it holds.
            if (!IsFilterMode)
            {
                await LoadTransactionTab(true);
            }
        }
        finally
        {
            IsRefreshing = false;
            SetNotBusy();
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task LoadMoreCharges()
    {
        try
        {
            SetBusy();

            // The next page ends just before the oldest session shown.
            var newTransactions = IsFilterModeWithoutSelection
                ? await GetFilteredTransactionsAsync(((DateTimeOffset)Filters.Start).ToUnixTimeMilliseconds(), _chargesEndTs)
                : await GetTransactionsAsync();

            // The new page joins what is shown, newest first; the rows start unselected.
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
    private async Task OpenDeliveryDetails(SelectableChargesTransactionDto dto)
    {
        // In selection mode a tap selects the row instead of opening the chart.
        if (IsSelectionMode)
        {
            dto.IsSelected = !dto.IsSelected;
            return;
        }

        try
        {
            dto.Transaction.RfidSerialNumber = dto.Transaction.RfidSerialNumber?.ToUpper();
            await PushHelper.PushTelemetryChartPage(this, dto.Transaction);
        }
        finally
        {
            // Repeated taps while the chart opens are ignored.
            await Task.Delay(1000);
        }
    }

    public async Task LoadTransactionTab(bool force = false)
    {
        // Offline nothing is loaded, so the next call after the connection returns loads. A load
        // already running (the tab appearing while it is selected) is not started twice.
        if (IsOffline || _isLoadingRecharges || (AreRechargesLoaded && !force))
        {
            return;
        }

        try
        {
            _isLoadingRecharges = true;
            SetBusy();

            // Paging restarts from now on every (re)load.
            SetChargesSearchTimespan();
            Filters = await GetDefaultFiltersAsync();
            IsFilterMode = false;

            var transactions = await GetTransactionsAsync();

            IsSelectionMode = false;
            AllSelected = false;
            SelectDeselectAllText = Localizator.Instance["SelectAll"];
            ShowTransactions(transactions);
            AreRechargesLoaded = true;
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
        finally
        {
            _isLoadingRecharges = false;
            SetNotBusy();
        }
    }

    public async Task UndoSelectionAsync()
    {
        IsSelectionMode = false;
        AllSelected = false;
        SelectDeselectAllText = Localizator.Instance["SelectAll"];
        foreach (var item in SelectableTransactions)
        {
            item.IsSelected = false;
        }

        await Task.CompletedTask;
    }

    public async Task ShareTransactionsAsync()
    {
        try
        {
            // The selected sessions; with none selected, every session shown.
            var transactions = SelectableTransactions.Where(x => x.IsSelected).Select(x => x.Transaction).ToList();
            if (transactions.Count == 0)
            {
                transactions = Transactions;
            }

            var report = await _reportService.GenerateReportFromRechargeSessions(transactions, Utilities.GetReportInfoLoc());

            // Spaces and slashes of the culture's date become underscores, to make a file name.
            var fileTitle = $"{Localizator.Instance["ReportTitle"]}_{DateTime.Now.ToString(PrilalinSettings.CurrentCulture).Replace(' ', '_').Replace('/', '_')}.csv";
            var filePath = Path.Combine(FileSystem.CacheDirectory, fileTitle);
            await File.WriteAllBytesAsync(filePath, report);

            await Share.RequestAsync(new ShareFileRequest
            {
                Title = fileTitle,
                File = new ShareFile(filePath)
            });

            await UndoSelectionAsync();
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
    }

    private async Task ReloadFilters(ChargesTransactionFilters filters)
    {
        Filters = filters;

        if (Filters.IsRemoved)
        {
            Filters.IsRemoved = false;
            IsFilterMode = false;
            await LoadTransactionTab(true);
            return;
        }

        // A popup closed without confirming returns the filter inactive: nothing changes.
        if (!Filters.Active)
        {
            return;
        }

        IsFilterMode = true;
        var transactions = await GetFilteredTransactionsAsync(
            ((DateTimeOffset)Filters.Start).ToUnixTimeMilliseconds(),
            ((DateTimeOffset)Filters.End).ToUnixTimeMilliseconds());
        ShowTransactions(transactions);
    }

    private void ShowTransactions(IEnumerable<ChargesTransactionDto> transactions)
    {
        SelectableTransactions = new ObservableCollection<SelectableChargesTransactionDto>(
            transactions.Select(x => new SelectableChargesTransactionDto { Transaction = x, IsSelected = false }));

        if (SelectableTransactions.Any())
        {
            // The next page ends 1 ms before the oldest session shown.
            _chargesEndTs = ((DateTimeOffset)Transactions.Last().TelemetryDate).ToUnixTimeMilliseconds() - 1;
            MyTransactionsListHasElements = true;
            return;
        }

        MyTransactionsListHasElements = false;
    }

    private void SetChargesSearchTimespan()
    {
        _chargesEndTs = ((DateTimeOffset)DateTime.Now).ToUnixTimeMilliseconds();
        _chargesStartTs = ((DateTimeOffset)DateTime.Now.AddDays(_checkChargesUpToDaysAgo * -1)).ToUnixTimeMilliseconds();
    }

    private async Task<List<ChargesTransactionDto>> GetTransactionsAsync()
    {
        var email = await _userService.GetCurrentUserEmail();
        // One more than a page is asked for: getting it means an older page exists.
        var charges = (await _telemetryService.GetUserChargesTransactions(email, _chargesStartTs, _chargesEndTs, _chargesShownItemsLimit + 1)).ToList();
        ShowLoadMoreChargesButton = charges.Count > _chargesShownItemsLimit;

        return Network.NetworkViewModel.Localize(charges.Take(_chargesShownItemsLimit));
    }

    private async Task<List<ChargesTransactionDto>> GetFilteredTransactionsAsync(long startTs, long endTs)
    {
        var email = await _userService.GetCurrentUserEmail();
        var filter = new UserTelemetryFilterDto(
            (Filters.WallboxSelected ?? new List<SelectableWallboxDto>()).Select(x => x.SerialNumber).ToArray(),
            startTs,
            endTs,
            _chargesShownItemsLimit + 1,
            (Filters.RfidsSelected ?? new List<SelectableRfidDto>()).Select(x => x.Rfid.SerialNumber).ToArray());

        var charges = (await _telemetryService.GetUserChargesTransactionsFiltered(email, filter)).ToList();
        ShowLoadMoreChargesButton = charges.Count > _chargesShownItemsLimit;

        return Network.NetworkViewModel.Localize(charges.Take(_chargesShownItemsLimit));
    }

    /// <summary>
    /// The filter offers a date range, the user's wallboxes (in every network the user belongs to)
    /// and the user's RFID cards; no per-user choice, since these are the user's own sessions.
    /// </summary>
    private async Task<ChargesTransactionFilters> GetDefaultFiltersAsync()
    {
        if (_filterWallboxes == null)
        {
            _filterWallboxes = await GetFilterWallboxesAsync();
        }

        if (_filterRfids == null)
        {
            try
            {
                var email = await _userService.GetCurrentUserEmail();
                _filterRfids = (await _rfidService.GetUserRfids(email) ?? Enumerable.Empty<RfidDto>())
                    .Select(x => new SelectableRfidDto { Rfid = x, IsSelected = false }).ToList();
            }
            catch (Exception e)
            {
                // Without the cards the filter still works by date and wallbox.
                _logger.LogError(e, "RFID cards for the filter not available");
            }
        }

        foreach (var wallbox in _filterWallboxes)
        {
            wallbox.IsSelected = false;
        }

        foreach (var rfid in _filterRfids ?? new List<SelectableRfidDto>())
        {
            rfid.IsSelected = false;
        }

        return new ChargesTransactionFilters
        {
            DateEnabled = true,
            WallboxEnabled = _filterWallboxes.Any(),
            SelectableWallboxesDataSource = new ObservableCollection<SelectableWallboxDto>(_filterWallboxes),
            WallboxSelected = new List<SelectableWallboxDto>(),
            RfidEnabled = _filterRfids?.Any() ?? false,
            SelectableRfidsDataSource = new ObservableCollection<SelectableRfidDto>(_filterRfids ?? new List<SelectableRfidDto>()),
            RfidsSelected = new List<SelectableRfidDto>(),
            UserEnabled = false,
            SelectableTransactionUserDataSource = new ObservableCollection<SelectableTransactionUserDto>(),
            TransactionUserSelected = new List<SelectableTransactionUserDto>(),
            Start = DateTime.Now,
            End = DateTime.Now,
        };
    }

    private async Task<List<SelectableWallboxDto>> GetFilterWallboxesAsync()
    {
        var wallboxes = new List<SelectableWallboxDto>();
        try
        {
            var email = await _userService.GetCurrentUserEmail();
            var networks = await _networkService.GetNetworkListAsync();
            foreach (var network in networks ?? new List<NetworkWithManagementDto>())
            {
                var evses = await _networkService.GetMemberEvsesInNetworkByUid(network.Uid, email);
                wallboxes.AddRange((evses ?? new List<IWallboxDto>())
                    .Where(x => wallboxes.All(w => w.SerialNumber != x.SerialNumber))
                    .Select(x => new SelectableWallboxDto(x.WallboxType, x.SerialNumber, x.WallboxAttribute.WallboxName,
                        network.NetworkAttributeDto.DisplayName, false)));
            }
        }
        catch (Exception e)
        {
            // Without the wallboxes the filter still works by date.
            _logger.LogError(e, "Wallboxes for the filter not available");
        }

        return wallboxes.OrderBy(x => x.WallboxName).ToList();
    }
}
