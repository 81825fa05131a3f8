/*
 * Backs a wallbox's recharge-session list. It loads sessions from the telemetry service in pages,
 * wraps each one as a selectable item, and lets the user filter, page further back, select rows
 * and share the selected sessions as a CSV file. Each request asks for one item more than the page
 * size, and that extra item only signals whether a further page exists. The fields _chargesStartTs
 * and _chargesEndTs hold the search window, and _chargesEndTs moves back to just before the oldest
 * loaded session after every load. LoadTransactionTab has to run before any member that enumerates
 * SelectableTransactions, because that is where the list is first assigned.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.Resources.Helpers;
using prilalin.lorremex.services.Helpers;
using prilalin.lorremex.services.Services;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;
using Microsoft.Extensions.DependencyInjection;

namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews;

public partial class RechargesViewModel : ObservableObject
{
    /// <summary>
    /// Builds a new list from the selectable wrappers on every access. The paging code reads its
    /// Last() element to find the oldest loaded session.
    /// </summary>
    public List<ChargesTransactionDto> Transactions => SelectableTransactions.Select(x => x.Transaction).ToList();
    private readonly ITelemetryService _telemetryService;
    private readonly IRfidService _rfidService;
    private readonly ISecureStorageHelper _secureStorageHelper;
    private readonly IReportService _reportService;
    /// <summary>
    /// Page size. Telemetry requests ask for this value plus one, which is 9 items.
    /// </summary>
    private readonly int _chargesShownItemsLimit = 8;
    private readonly int _checkChargesUpToDaysAgo = 365;

    /// <summary>
    /// Taken from the binding context of the page that is current when this view model is
    /// constructed, because field initializers run before the constructor body. The cast throws if
    /// that context is not a BaseViewModel.
    /// </summary>
    [ObservableProperty] private BaseViewModel _baseVm = (BaseViewModel)Shell.Current.CurrentPage.BindingContext;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private bool _isAdmin;
    [ObservableProperty] private string _selectDeselectAllText;
    /// <summary>
    /// The listed computed properties are recalculated from this flag, so it raises change
    /// notifications for each of them too.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsFilterModeWithoutSelection), nameof(CanSelect), nameof(CanLoadMore), nameof(IsExportVisible), nameof(IsDownloadVisible))]
    private bool _isSelectionMode;
    [ObservableProperty] private bool _allSelected;
    [ObservableProperty] private IList<MemberDto> _members;
    [ObservableProperty] private bool _areRechargesLoaded;
    [ObservableProperty] private UserDto _user;
    [ObservableProperty] private ChargesTransactionFilters _filters;
    [ObservableProperty][NotifyPropertyChangedFor(nameof(IsExportVisible), nameof(IsDownloadVisible))] private bool _isSessionsSelected;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CanLoadMore))] private bool _showLoadMoreChargesButton;
    [ObservableProperty] private ObservableCollection<SelectableChargesTransactionDto> _selectableTransactions;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsFilterModeWithoutSelection))] private bool _isFilterMode;
    [ObservableProperty][NotifyPropertyChangedFor(nameof(CanSelect))] private bool _myTransactionsListHasElements;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(SccLimitInWattMonophase), nameof(SccLimitInWattThreephase))] private IWallboxDto _wallboxDto;
    [ObservableProperty] private string _sccLimitInWattMonophase;
    [ObservableProperty] private string _sccLimitInWattThreephase;

    /// <summary>
    /// Unix milliseconds. After each load the end is set to the oldest loaded session's telemetry
    /// time minus 1 ms, so the next page starts strictly before it.
    /// </summary>
    private long _chargesEndTs;
    private long _chargesStartTs;

    /// <summary>
    /// These computed properties combine the stored flags. For example, in selection mode with
    /// sessions selected, the download action shows and the export action hides.
    /// </summary>
    public bool IsFilterModeWithoutSelection => IsFilterMode && !IsSelectionMode;
    public bool CanSelect => !IsSelectionMode && MyTransactionsListHasElements;
    public bool CanLoadMore => ShowLoadMoreChargesButton && !IsSelectionMode;
    public bool IsExportVisible => IsSessionsSelected && !IsSelectionMode;
    public bool IsDownloadVisible => IsSessionsSelected && IsSelectionMode;

    public RechargesViewModel(IWallboxDto wallboxDto, IList<MemberDto> members, UserDto user, ChargesTransactionFilters filters, bool isAdmin)
    {
        // Services come from the application's container. GetService returns null for a type that
        // is not registered.
        _telemetryService = IPlatformApplication.Current.Services.GetService<ITelemetryService>();
        _rfidService = IPlatformApplication.Current.Services.GetService<IRfidService>();
        _reportService = IPlatformApplication.Current.Services.GetService<IReportService>();
        _secureStorageHelper = IPlatformApplication.Current.Services.GetService<ISecureStorageHelper>();

        // Sets the initial 365-day window so a later page request has bounds even before
        // LoadTransactionTab has run.
        SetChargesSearchTimespan();
        WallboxDto = wallboxDto;
        Members = members;
        User = user;
        Filters = filters;
        // Starts with sessions selected, which makes IsExportVisible true while selection mode is
        // off.
        IsSessionsSelected = true;
        IsAdmin = isAdmin;
    }

    /// <summary>
    /// Generated hook that runs only when AllSelected actually changes value. It pushes the new
    /// value onto every item and swaps the button text between the two localized labels.
    /// </summary>
    partial void OnAllSelectedChanged(bool value)
    {
        SelectDeselectAllText = AllSelected ? Localizator.Instance["UnselectAll"] : Localizator.Instance["SelectAll"];
        SelectableTransactions.ToList().ForEach(x =>
        {
            x.IsSelected = AllSelected;
        });
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenFilterPopup()
    {
        await OpenFilterPopupAsync();
    }

    
    private async Task OpenFilterPopupAsync()
    {
        try
        {
            // Tells the popup whether a filter is currently applied (filter mode and not
            // selecting).
            Filters.IsFiltered = IsFilterModeWithoutSelection;
            var result = await PushHelper.ShowTelemetryFilterPopup(BaseVm, Filters);

            // A null result means nothing reloads. The finally block still runs, so the busy state
            // is cleared after the 1-second delay in every case.
            if (result != null)
            {
                var dtoResult = result;
                BaseVm.SetBusy();
                await ReloadFilters(dtoResult);
            }
        }
        finally
        {
            await BaseViewModel.AddDelayForSetNotBusyAsync(1000);
            BaseVm.SetNotBusy();
        }
    }

    /// <summary>
    /// Applies a filter result in a fixed order: it enters filter mode, then handles removal, then
    /// reloads. If the filter is neither active nor removed, nothing is fetched and the list keeps
    /// its current contents.
    /// </summary>
    private async Task ReloadFilters(ChargesTransactionFilters filters)
    {
        Filters = filters;

        if (!IsFilterMode && Filters.Active)
        {
            IsFilterMode = true;
        }

        // Removal resets dates, wallbox, user and RFID choices and sets Active to false. That
        // guarantees the else-if branch below reloads the unfiltered list.
        if (Filters.IsRemoved)
        {
            Filters.Start = DateTime.Now;
            Filters.End = DateTime.Now;
            Filters.WallboxSelected = new List<SelectableWallboxDto>();
            Filters.SelectableTransactionUserDataSource = new ObservableCollection<SelectableTransactionUserDto>();
            Filters.Active = false;
            Filters.SelectableRfidsDataSource = new ObservableCollection<SelectableRfidDto>();

            if (IsFilterMode)
            {
                IsFilterMode =false;
            }
        }

        if (Filters.Active)
        {
            await InnerLoadFullFilterChargesAsync(Filters);
        }
        else if (Filters.IsRemoved)
        {
            // The flag is cleared before the forced reload, so a later ReloadFilters call does not
            // treat this filter as removed again.
            Filters.IsRemoved = false;
            await LoadTransactionTab(true);
        }
    }

    private async Task InnerLoadFullFilterChargesAsync(ChargesTransactionFilters filters)
    {
        // Sends the selected users' emails, the current user's email, the not-authenticated flag,
        // the start and end as Unix milliseconds, a count of page size plus one, and the selected
        // RFID serial numbers. Casting a local or unspecified DateTime to DateTimeOffset applies
        // the local offset.
        var filter = new common.Dtos.Telemetry.DeviceTelemetryFilterDto(
            filters.TransactionUserSelected.Select(x=>x.Email).ToArray(),
            User.Email,
            filters.NotAuthenticatedTransaction,
            ((DateTimeOffset)filters.Start).ToUnixTimeMilliseconds(),
            ((DateTimeOffset)filters.End).ToUnixTimeMilliseconds(),
            _chargesShownItemsLimit + 1,
            filters.RfidsSelected.Select(x => x.Rfid.SerialNumber).ToArray());

        var response = await GetFullFilteredTransactions(filter);
        // A filtered load replaces the list rather than appending to it, and every item starts
        // unselected.
        SelectableTransactions = new ObservableCollection<SelectableChargesTransactionDto>();

        foreach (var item in response)
        {
            SelectableTransactions.Add(new SelectableChargesTransactionDto
            {
                Transaction = item,
                IsSelected = false
            });
        }

        if (SelectableTransactions.Any())
        {
            // Moves the paging cursor to 1 ms before the oldest loaded session. For a last
            // telemetry time of 1,700,000,000,000 the cursor becomes 1,699,999,999,999.
            _chargesEndTs = ((DateTimeOffset)Transactions.Last().TelemetryDate).ToUnixTimeMilliseconds() - 1;
            MyTransactionsListHasElements = true;
            return;
        }

        MyTransactionsListHasElements = false;
    }

    /// <summary>
    /// Returns every session the filtered endpoint gives back, with localized label strings filled
    /// in. Only ConnectivityException is handled, and it yields an empty collection. Any other
    /// exception reaches the caller.
    /// </summary>
    private async Task<ObservableCollection<ChargesTransactionDto>> GetFullFilteredTransactions(common.Dtos.Telemetry.DeviceTelemetryFilterDto filterDto)
    {
        var transactions = new ObservableCollection<ChargesTransactionDto>();

        try
        {
            var charges = await _telemetryService.GetEvseRechargeSessionsFiltered(WallboxDto.SerialNumber, filterDto);

            // When 9 items come back for a page size of 8, the load-more button is shown.
            ShowLoadMoreChargesButton = charges.Count() > _chargesShownItemsLimit;
            transactions = new ObservableCollection<ChargesTransactionDto>(charges);


            transactions.ToList().ForEach(x =>
            {
                // Authentication statuses not listed here keep the string they already had.
                x.AuthenticationStatusString = x.AuthenticationStatus switch
                {
                    AuthenticationStatus.NoAuth => Localizator.Instance["SessionsNoAuth"],
                    AuthenticationStatus.MySession => Localizator.Instance["SessionsMySession"],
                    AuthenticationStatus.OtherSession => Localizator.Instance["SessionsAuthByOther"],
                    _ => x.AuthenticationStatusString
                };

                // SessionUnknownWithTelemetry gets a null label.
                x.SessionTypeString = x.SessionType switch
                {
                    SessionType.SessionUnknown => Localizator.Instance["SessionsNoAuth"],
                    SessionType.SessionFromApp => Localizator.Instance["SessionTypeAuthWithApp"],
                    SessionType.SessionFromKey => Localizator.Instance["SessionTypeKey"],
                    SessionType.SessionFromRFID => Localizator.Instance["SessionTypeRFID"],
                    SessionType.SessionFromAppWithRFID => Localizator.Instance["SessionTypeAuthWithRFID"],
                    SessionType.SessionAutostart => Localizator.Instance["SessionTypeAutostartOn"],
                    SessionType.SessionObsoleteApp => Localizator.Instance["SessionTypeObsoleteApp"],
                    SessionType.SessionUnknownWithTelemetry => null
                };
            });
        }
        catch (ConnectivityException e)
        {
            await BaseVm.ManageExceptionAsync(e, true,true);
        }

        return transactions;
    }

    /// <summary>
    /// Loads the first unfiltered page. It does nothing while offline, and it does nothing when a
    /// load has already happened unless force is true. Every path past the offline check marks the
    /// tab as loaded, even when WallboxDto is null.
    /// </summary>
    public async Task LoadTransactionTab(bool force = false)
    {
        if (BaseVm.IsOffline)
            return;

        if (AreRechargesLoaded && !force)
        {
            return;
        }

        // Resets the window to the last 365 days, so a forced reload starts from the newest
        // sessions again instead of from the paging cursor.
        SetChargesSearchTimespan();

        if (WallboxDto != null)
        {
            // Rebuilds the default filters, which also leaves filter mode, before fetching. A
            // reload therefore discards any filter the user had applied.
            await GetDefaultFilters(Members);
            var transactions = await GetTransactions();

            // Leaves selection mode and clears the select-all state before the list is replaced,
            // so no stale selection survives the reload.
            IsSelectionMode = false;
            AllSelected = false;
            SelectDeselectAllText = Localizator.Instance["SelectAll"];
            SelectableTransactions = new ObservableCollection<SelectableChargesTransactionDto>();
            foreach (var item in transactions)
            {
                SelectableTransactions.Add(new SelectableChargesTransactionDto
                {
                    Transaction = item,
                    IsSelected = false
                });
            }
        }

        if (SelectableTransactions.SafeAny())
        {
            _chargesEndTs = ((DateTimeOffset)Transactions.Last().TelemetryDate).ToUnixTimeMilliseconds()-1;
            MyTransactionsListHasElements = true;
        }
        else
        {
            MyTransactionsListHasElements = false;
        }
        AreRechargesLoaded = true;
    }


    /// <summary>
    /// Both bounds use local now. For example, on a given day the start is the same clock time 365
    /// days earlier, converted to Unix milliseconds.
    /// </summary>
    private void SetChargesSearchTimespan()
    {
        _chargesEndTs = ((DateTimeOffset)DateTime.Now).ToUnixTimeMilliseconds();
        _chargesStartTs = ((DateTimeOffset)DateTime.Now.AddDays(_checkChargesUpToDaysAgo * -1)).ToUnixTimeMilliseconds();
    }

    /// <summary>
    /// Builds the filter popup's default data sources from the wallbox members and the RFIDs the
    /// user may filter by, then replaces Filters and turns filter mode off.
    /// </summary>
    private async Task GetDefaultFilters(IList<MemberDto> members)
    {
        // The names are the member's name and surname joined by a space. This query is lazy and is
        // only enumerated when the ObservableCollection below is built.
        var selectableTransactionUsers = members.Select(x => new SelectableTransactionUserDto
        {
            FullName = x.User.UserAttribute.Name + " " + x.User.UserAttribute.Surname,
            IsSelected = false,
            Email = x.User.Email
        });

        IEnumerable<SelectableRfidDto> selectableWallboxRfids;
        // Admins get every RFID registered on the wallbox. Other users get only their own RFID,
        // looked up by the email in secure storage, so their list holds zero or one entry.
        if (IsAdmin)
        {
            var response = await _rfidService.GetWallboxRfids(WallboxDto.SerialNumber);
            selectableWallboxRfids = response.ToList().Select(x => new SelectableRfidDto
            {
                Rfid = x,
                IsSelected = false
            });
        }
        else
        {
            var email = await _secureStorageHelper.GetCurrentUserEmailAsync();
            var rfid = await _rfidService.GetUserWallboxRfid(email, WallboxDto.SerialNumber);
            var rfids = rfid != null ? new List<RfidDto>(1) { rfid } : new List<RfidDto>();
            selectableWallboxRfids = rfids.Select(x => new SelectableRfidDto
            {
                Rfid = x,
                IsSelected = false
            });
        }

        // The RFID filter is enabled only when at least one RFID exists, and the user filter only
        // for admins. Both dates start at now.
        Filters = new ChargesTransactionFilters()
        {
            DateEnabled = true,
            WallboxEnabled = false,
            RfidEnabled = selectableWallboxRfids.SafeAny(),
            SelectableRfidsDataSource = new ObservableCollection<SelectableRfidDto>(selectableWallboxRfids),
            SelectableWallboxesDataSource = new ObservableCollection<SelectableWallboxDto>(),
            Start = DateTime.Now,
            End = DateTime.Now,
            UserEnabled = IsAdmin,
            SelectableTransactionUserDataSource = new ObservableCollection<SelectableTransactionUserDto>(selectableTransactionUsers)
        };
        IsFilterMode = false;
    }

    /// <summary>
    /// Fetches one page inside the current window and localizes its labels. Any exception is
    /// handled through BaseVm and yields an empty collection.
    /// </summary>
    private async Task<ObservableCollection<ChargesTransactionDto>> GetTransactions()
    {
        var transactions = new ObservableCollection<ChargesTransactionDto>();

        try
        {
            var charges = await _telemetryService.GetEvseRechargeSessions(
                WallboxDto.SerialNumber,
                _chargesStartTs,
                _chargesEndTs,
                _chargesShownItemsLimit + 1);
            // Of up to 9 returned items only the first 8 are kept. For example, 9 items show the
            // button and keep 8, while 5 items hide it and keep all 5.
            ShowLoadMoreChargesButton = charges.Count() > _chargesShownItemsLimit;
            transactions = new ObservableCollection<ChargesTransactionDto>(charges.Take(_chargesShownItemsLimit));


            transactions.ToList().ForEach(x =>
            {
                x.AuthenticationStatusString = x.AuthenticationStatus switch
                {
                    AuthenticationStatus.NoAuth => Localizator.Instance["SessionsNoAuth"],
                    AuthenticationStatus.MySession => Localizator.Instance["SessionsMySession"],
                    AuthenticationStatus.OtherSession => Localizator.Instance["SessionsAuthByOther"],
                    _ => x.AuthenticationStatusString
                };

                x.SessionTypeString = x.SessionType switch
                {
                    SessionType.SessionUnknown => Localizator.Instance["SessionsNoAuth"],
                    SessionType.SessionFromApp => Localizator.Instance["SessionTypeAuthWithApp"],
                    SessionType.SessionFromKey => Localizator.Instance["SessionTypeKey"],
                    SessionType.SessionFromRFID => Localizator.Instance["SessionTypeRFID"],
                    SessionType.SessionFromAppWithRFID => Localizator.Instance["SessionTypeAuthWithRFID"],
                    SessionType.SessionAutostart => Localizator.Instance["SessionTypeAutostartOn"],
                    SessionType.SessionObsoleteApp => Localizator.Instance["SessionTypeObsoleteApp"],
                    SessionType.SessionUnknownWithTelemetry => null
                };
            });
        }
        catch (Exception e)
        {
            await BaseVm.ManageExceptionAsync(e, true, true);
        }

        return transactions;
    }

    /// <summary>
    /// Wraps the clear in the busy state. The finally block clears it even if the reload throws.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task ClearFilter()
    {
        try
        {
            BaseVm.SetBusy();

            await ClearFilterAsync();
        }
        finally
        {
            BaseVm.SetNotBusy();
        }
    }
    private async Task ClearFilterAsync()
    {
        // Marks the current filter as removed so that ReloadFilters resets it and reloads the
        // unfiltered list.
        Filters.IsRemoved = true;
        await ReloadFilters(Filters);
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task UndoSelection()
    {
        await UndoSelectionAsync();
    }

    /// <summary>
    /// Leaves selection mode and clears every item. The explicit loop and label assignment are
    /// needed because the AllSelected hook runs only on a change, and items can be selected one by
    /// one while AllSelected is already false.
    /// </summary>
    public async Task UndoSelectionAsync()
    {
        IsSelectionMode = false;
        AllSelected = false;
        SelectDeselectAllText = Localizator.Instance["SelectAll"];
        SelectableTransactions.ToList().ForEach(x =>
        {
            x.IsSelected = false;
        });
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task RefreshTransactionsList()
    {
        try
        {
            BaseVm.SetBusy();
            await InnerRefreshTransactionsListAsync();
        }
        catch (Exception e)
        {
            await BaseVm.ManageExceptionAsync(e, true, true);
        }
        finally
        {
            // Resetting IsRefreshing in finally ends the refreshing state even when the reload
            // fails.
            IsRefreshing = false;
            BaseVm.SetNotBusy();
        }

    }

    private async Task InnerRefreshTransactionsListAsync()
    {
        // In filter mode a refresh fetches nothing, so the filtered list stays as it is.
        if (!IsFilterMode)
        {
            await LoadTransactionTab(true);
        }
    }


    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task LoadMoreCharges()
    {
        await InnerLoadMoreChargesAsync();
    }

    /// <summary>
    /// Fetches the next older page, merges it with the loaded sessions, and rebuilds the list with
    /// every item unselected.
    /// </summary>
    private async Task InnerLoadMoreChargesAsync()
    {
        try
        {
            BaseVm.SetBusy();


            ObservableCollection<ChargesTransactionDto> newTransactions = new();


            // With a filter applied, the filter's start date is kept but the end becomes the
            // paging cursor, so only sessions older than the current list are requested.
            if (IsFilterModeWithoutSelection)
            {
                var filter = new common.Dtos.Telemetry.DeviceTelemetryFilterDto(
                    Filters.TransactionUserSelected.Select(x => x.Email).ToArray(),
                    User.Email,
                    Filters.NotAuthenticatedTransaction,
                    ((DateTimeOffset)Filters.Start).ToUnixTimeMilliseconds(),
                    _chargesEndTs,
                    _chargesShownItemsLimit + 1,
                    Filters.RfidsSelected.Select(x => x.Rfid.SerialNumber).ToArray());

                newTransactions = await GetFullFilteredTransactions(filter);
            }
            else
            {
                // Unfiltered paging reuses GetTransactions, whose end bound is the cursor moved by
                // the previous load.
                newTransactions = await GetTransactions();
            }

            // The new and existing sessions are merged and sorted newest first by StartDate. The
            // cursor below, however, is taken from the last item's TelemetryDate.
            var joinTransaction = newTransactions.ToList()
                .Concat(Transactions).OrderByDescending(x => x.StartDate);

            SelectableTransactions = new ObservableCollection<SelectableChargesTransactionDto>();
            foreach (var item in joinTransaction)
            {
                SelectableTransactions.Add(new SelectableChargesTransactionDto
                {
                    Transaction = item,
                    IsSelected = false
                });
            }

            if (SelectableTransactions.Any())
            {
                _chargesEndTs = ((DateTimeOffset)Transactions.Last().TelemetryDate).ToUnixTimeMilliseconds() - 1;
                MyTransactionsListHasElements = true;
                return;
            }

            MyTransactionsListHasElements = false;
        }

        catch (ConnectivityException e)
        {
            await BaseVm.ManageExceptionAsync(e, true, true);
        }
        finally
        {
            BaseVm.SetNotBusy();
        }
    }

    /// <summary>
    /// Exports only the selected sessions. It writes the generated report bytes to a CSV file in
    /// the app cache and opens the platform share sheet. Any failure is handled through BaseVm.
    /// </summary>
    public async Task ShareTransactionsAsync()
    {
        try
        {
            var transactions = SelectableTransactions
                .Where(x => x.IsSelected)
                .Select(x => x.Transaction).ToList();
            
            var report = await _reportService.GenerateWallboxReportFromRechargeSessions(transactions, WallboxDto.WallboxAttribute.WallboxName, WallboxDto.SerialNumber, Utilities.GetReportInfoLoc());

            // The file name is the localized title plus the current time formatted in the app
            // culture. Spaces and slashes become underscores because a slash would act as a path
            // separator.
            var fileTitle = $"{Localizator.Instance["ReportTitle"]}_{DateTime.Now.ToString(PrilalinSettings.CurrentCulture).Replace(' ', '_').Replace('/', '_')}.csv";
            string filePath = Path.Combine(FileSystem.CacheDirectory, fileTitle);
            await File.WriteAllBytesAsync(filePath, report);

            await Share.RequestAsync(new ShareFileRequest()
            {
                Title = fileTitle,
                File = new ShareFile(filePath)
            });

            // After sharing, selection is cleared. LoadTransactionTab(false) returns at once when
            // the tab is already loaded, so the list is not fetched again.
            await UndoSelectionAsync();
            await LoadTransactionTab(false);
        }
        catch (Exception e)
        {
            await BaseVm.ManageExceptionAsync(e, true, true);
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenDeliveryDetails(SelectableChargesTransactionDto dto)
    {
        await InnerOpenDeliveryDetails(dto);
    }

    /// <summary>
    /// Serves a tap on a session. In selection mode the tap only toggles that item's selection;
    /// otherwise the session's chart page opens.
    /// </summary>
    private async Task InnerOpenDeliveryDetails(SelectableChargesTransactionDto dto)
    {
        if (IsSelectionMode)
        {
            dto.IsSelected = !dto.IsSelected;
            return;
        }

        try
        {
            // Stamps the wallbox name and serial onto the transaction object itself before
            // navigation and upper-cases its RFID serial. A null serial stays null.
            dto.Transaction.EvseName = WallboxDto.WallboxAttribute.WallboxName;
            dto.Transaction.SerialNumber = WallboxDto.SerialNumber;
            dto.Transaction.RfidSerialNumber = dto.Transaction.RfidSerialNumber?.ToUpper();
            
            await PushHelper.PushTelemetryChartPage(BaseVm, dto.Transaction);
        }
        finally
        {
            // Waits 1 second after navigation, or after a failed navigation, before the command
            // finishes. Because concurrent runs are disabled, repeated taps are ignored during
            // that time.
            await Task.Delay(1000);
        }
    }
}
