/*
 * Drives a filter popup for charge transactions that has a main page with a date range and three
 * selection sub-pages for wallboxes, users and RFID tags. OnNavigatedTo takes the incoming
 * ChargesTransactionFilters as the working object Filters, keeps a copy in InputFilters and builds
 * one summary string per list. Opening a sub-page snapshots that list, then either Add rebuilds
 * the summary or Cancel restores the snapshot, and both return to the main page. Exactly one
 * Is...FilterSelected flag is true at a time, and FilterAsync and NavigateBack branch on it. On
 * the main page, FilterAsync closes the popup with the edited Filters, while NavigateBack closes
 * it with InputFilters.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Localizations;
using System.Collections.ObjectModel;
using System.Transactions;

namespace prilalin.lorremex.Features.TelemetryChart
{
    public partial class TelemetryFilterViewModel : BasePopupViewModel
    {
        #region Params
        /// <summary>
        /// Uses the short date pattern of the culture held in PrilalinSettings, so the formatted
        /// dates follow that setting rather than the thread culture.
        /// </summary>
        public string DateFormat => PrilalinSettings.CurrentCulture.DateTimeFormat.ShortDatePattern;
        [ObservableProperty]
        private DateTime _startDate;
        [ObservableProperty]
        private DateTime _endDate;
        [ObservableProperty]
        private string _formattedStartDate;
        [ObservableProperty]
        private string _formattedEndDate;

        /// <summary>
        /// Replacing Filters also raises change notifications for the two HasElements flags,
        /// because those flags read their values from the data sources on Filters.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(WallboxDataSourceHasElements),nameof(RfidDataSourceHasElements))] 
        private ChargesTransactionFilters _filters;
        /// <summary>
        /// Holds the copy made at the end of OnNavigatedTo, which NavigateBack returns when the
        /// popup is dismissed from the main page.
        /// </summary>
        [ObservableProperty]
        private ChargesTransactionFilters _inputFilters;

        /// <summary>
        /// These three snapshots and InnerNotAuthenticatedTransaction are taken when a sub-page
        /// opens, and the matching InnerCancel method restores from them.
        /// </summary>
        [ObservableProperty]
        private IEnumerable<SelectableWallboxDto> _innerWallboxInputFilters;
        [ObservableProperty]
        private IEnumerable<SelectableTransactionUserDto> _innerUserInputFilters;
        [ObservableProperty]
        private IEnumerable<SelectableRfidDto> _innerRfidInputFilters;

        [ObservableProperty]
        private bool _innerNotAuthenticatedTransaction;
        [ObservableProperty]
        private string _selectedWallboxes;
        [ObservableProperty]
        private bool _selectAllWallboxes;
        [ObservableProperty]
        private string _selectedUsers;
        [ObservableProperty]
        private bool _selectAllUsers;
        [ObservableProperty]
        private string _selectedRfids;
        [ObservableProperty]
        private bool _selectAllRfids;
        [ObservableProperty]
        private bool _notAuthenticatedTransaction;
        [ObservableProperty]
        private bool _isWallboxFilterSelected;
        [ObservableProperty]
        private bool _isUserFilterSelected;
        [ObservableProperty]
        private bool _isRfidFilterSelected;
        /// <summary>
        /// Starts true so the popup opens on the main page before any navigation method has run.
        /// </summary>
        [ObservableProperty]
        private bool _isMainFilterSelected = true;

        /// <summary>
        /// Set by the view. The OpenStartDatePicker and OpenEndDatePicker commands do nothing while
        /// these are null.
        /// </summary>
        public Action OnOpenStartDate;
        public Action OnOpenEndDate;
        public bool WallboxDataSourceHasElements => Filters?.SelectableWallboxesDataSource != null && Filters.SelectableWallboxesDataSource.Any();
        public bool RfidDataSourceHasElements => Filters?.SelectableRfidsDataSource != null && Filters.SelectableRfidsDataSource.Any();

        #endregion

        /// <summary>
        /// Passes null to the base constructor, so this view model gets no base dependency through
        /// its constructor.
        /// </summary>
        public TelemetryFilterViewModel() : base(null) { }

        /// <summary>
        /// Each date change refreshes its display string, so FormattedStartDate and
        /// FormattedEndDate follow StartDate and EndDate, including the assignments made in
        /// OnNavigatedTo.
        /// </summary>
        partial void OnStartDateChanged(DateTime value)
        {
            FormatStartDate();
        }
        partial void OnEndDateChanged(DateTime value)
        {
            FormatEndDate();
        }
        private void FormatStartDate()
        {
            FormattedStartDate = StartDate.ToString(DateFormat);
        }

        private void FormatEndDate()
        {
            FormattedEndDate = EndDate.ToString(DateFormat);
        }

        /// <summary>
        /// Sets every item to the new flag value. The summary strings stay unchanged until an Add
        /// method runs.
        /// </summary>
        partial void OnSelectAllWallboxesChanged(bool value)
        {
            Filters.SelectableWallboxesDataSource.ToList().ForEach(c => c.IsSelected = value);
        }
        /// <summary>
        /// Selecting or clearing all users also sets the not-authenticated option to the same
        /// value, so "all" includes the NA entry.
        /// </summary>
        partial void OnSelectAllUsersChanged(bool value)
        {
            Filters.SelectableTransactionUserDataSource.ToList().ForEach(c => c.IsSelected = value);
            NotAuthenticatedTransaction = value;
        }
        partial void OnSelectAllRfidsChanged(bool value)
        {
            Filters.SelectableRfidsDataSource.ToList().ForEach(c => c.IsSelected = value);
        }

        [RelayCommand]
        private void ShowWallboxFilterPage()
        {
            InnerShowWallboxFilterPage();
        }

        [RelayCommand]
        private void ShowUserFilterPage()
        {
            InnerShowUserFilterPage();
        }

        [RelayCommand]
        private void ShowRfidFilterPage()
        {
            InnerShowRfidFilterPage();
        }

        [RelayCommand]
        private void ShowMainFilterPage()
        {
            InnerShowMainFilterPage();
        }

        [RelayCommand]
        private void AddWallboxFilter()
        {
            InnerAddWallboxFilter();
        }

        [RelayCommand]
        private void AddRfidFilter()
        {
            InnerAddRfidFilter();
        }

        [RelayCommand]
        private void AddUserFilter()
        {
            InnerAddUserFilter();
        }

        /// <summary>
        /// Flips the selection of the tapped item only, and the summary text stays unchanged until
        /// AddWallboxFilter runs. The same pattern is used for RFIDs and users below.
        /// </summary>
        [RelayCommand]
        private void SelectWallbox(object o)
        {
            (o as SelectableWallboxDto).IsSelected = !(o as SelectableWallboxDto).IsSelected;
            return;
        }

        /// <summary>
        /// Toggling the flag runs OnSelectAllWallboxesChanged, which pushes the new value to every
        /// item.
        /// </summary>
        [RelayCommand]
        private void AllWallboxes()
        {
            SelectAllWallboxes = !SelectAllWallboxes;
        }

        [RelayCommand]
        private void AllUsers()
        {
            SelectAllUsers = !SelectAllUsers;
        }

        [RelayCommand]
        private void AllRfids()
        {
            SelectAllRfids = !SelectAllRfids;
        }

        [RelayCommand]
        private void OpenStartDatePicker()
        {
            OnOpenStartDate?.Invoke();
        }

        [RelayCommand]
        private void OpenEndDatePicker()
        {
            OnOpenEndDate?.Invoke();
        }

        [RelayCommand]
        private void SelectRfid(object o)
        {
            (o as SelectableRfidDto).IsSelected = !(o as SelectableRfidDto).IsSelected;
            return;
        }

        [RelayCommand]
        private void SelectUser(object o)
        {
            (o as SelectableTransactionUserDto).IsSelected = !(o as SelectableTransactionUserDto).IsSelected;
            return;
        }

        [RelayCommand]
        private void SelectNotUserAuth()
        {
            NotAuthenticatedTransaction = !NotAuthenticatedTransaction;
        }

        /// <summary>
        /// With concurrent execution disabled, the command cannot start again while a close is
        /// still awaited. Every cancel command routes through NavigateBack, which picks its action
        /// from the current page flag.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task Close()
        {
            await NavigateBack();
        }

        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task CancelUserFilter()
        {
            await NavigateBack();
        }

        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task CancelWallboxFilter()
        {
            await NavigateBack();
        }

        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task CancelRfidFilter()
        {
            await NavigateBack();
        }

        /// <summary>
        /// Takes the filters passed in as navigation data. A null value or an object of another
        /// type throws inside the try block and goes to ManageExceptionAsync, and IsBusy is reset
        /// in every case.
        /// </summary>
        public override async Task OnNavigatedTo(object? data = null)
        {
            try
            {
                IsBusy = true;

                Filters = (ChargesTransactionFilters)data;
                Filters.Active = false;

                // Undoes the end-of-day time that FilterAsync stores, so the date picker shows the
                // bare day. For example, 23:59:59 minus 23 h 59 m 59 s gives 00:00:00 of the same
                // day.
                if (Filters.End.Hour == 23 && Filters.End.Minute == 59 && Filters.End.Second == 59)
                    Filters.End = Filters.End.AddHours(-23).AddMinutes(-59).AddSeconds(-59);


                // Each summary joins names with commas and shows "---" when nothing is selected.
                // For example, wallboxes named A and B give "A,B".
                SelectedWallboxes = Filters.WallboxSelected?.Count > 0 ? string.Join(',', Filters.WallboxSelected.Select(x => x.WallboxName)) : "---";
                string userSelected = Filters.TransactionUserSelected?.Count > 0 ? string.Join(',', Filters.TransactionUserSelected.Select(x => x.FullName ?? "")) : string.Empty;
                // Puts the localized NA label first when unauthenticated transactions are
                // included. For example, with users X and Y this gives "NA,X,Y", with no users
                // just "NA", and with neither the result is empty, so "---" is shown.
                if (Filters.NotAuthenticatedTransaction)
                    userSelected = $"{Localizator.Instance["NA"]}{(string.IsNullOrEmpty(userSelected) ? string.Empty : "," + userSelected)}";
                SelectedUsers = !string.IsNullOrEmpty(userSelected) ? userSelected : "---";
                SelectedRfids = Filters.RfidsSelected?.Count > 0 ? string.Join(',', Filters.RfidsSelected.Select(x => x.Rfid.SerialNumber)) : "---";
                NotAuthenticatedTransaction = Filters.NotAuthenticatedTransaction;
                // The copy is taken after Active is cleared and End is trimmed, so InputFilters
                // holds those adjusted values.
                InputFilters = Filters.DeepCopy();
                StartDate = Filters.Start;
                EndDate = Filters.End;
            }
            catch (Exception e)
            {
                await ManageExceptionAsync(e);
            }
            finally
            {
                IsBusy = false;
            }

        }

        /// <summary>
        /// Builds the wallbox summary from the current selection in the same format as
        /// OnNavigatedTo, then returns to the main page. The RFID version below uses serial
        /// numbers.
        /// </summary>
        private void InnerAddWallboxFilter()
        {
            var selectedWallboxes = Filters.SelectableWallboxesDataSource.Where(s => s.IsSelected);
            SelectedWallboxes = selectedWallboxes.Any() ? string.Join(',', selectedWallboxes.Select(x => x.WallboxName)) : "---";
            InnerShowMainFilterPage();
        }

        private void InnerAddRfidFilter()
        {
            var selectedRfids = Filters.SelectableRfidsDataSource.Where(s => s.IsSelected);
            SelectedRfids = selectedRfids.Any() ? string.Join(',', selectedRfids.Select(x => x.Rfid.SerialNumber)) : "---";
            InnerShowMainFilterPage();
        }

        /// <summary>
        /// A user with a null FullName adds an empty entry to the comma-joined list.
        /// </summary>
        private void InnerAddUserFilter()
        {
            var selectedUsers = Filters.SelectableTransactionUserDataSource.Where(s => s.IsSelected);
            var s = string.Join(',', selectedUsers.Select(x => x.FullName ?? ""));
            if (NotAuthenticatedTransaction)
                s = $"{Localizator.Instance["NA"]}{(string.IsNullOrEmpty(s) ? string.Empty : "," + s)}";
            SelectedUsers = !string.IsNullOrEmpty(s) ? s : "---";
            InnerShowMainFilterPage();
        }

        /// <summary>
        /// From a sub-page, this acts like that page's Add command. Only the main page commits
        /// Filters and closes the popup.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task FilterAsync()
        {
            if (IsMainFilterSelected)
            {
                Filters.Start = StartDate;
                Filters.End = EndDate;

                // Compares only the dates, so a start and end on the same day pass whatever their
                // times are.
                if (Filters.End.Date < Filters.Start.Date)
                {
                    await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["DateFilterConsistencyError"], Localizator.Instance["Ok"]);
                    return;
                }

                Filters.Active = true;
                Filters.IsRemoved = false;
                // Widens the range to whole days. For example, a start at 14:30 becomes 00:00:00,
                // and the end becomes 23:59:59 of its day, so the entire last day is included.
                Filters.End = new DateTime(Filters.End.Year, Filters.End.Month, Filters.End.Day, 23, 59 , 59);
                Filters.Start = new DateTime(Filters.Start.Year, Filters.Start.Month, Filters.Start.Day);

                // The selected lists are rebuilt from the IsSelected flags here, not from the
                // summary strings.
                Filters.WallboxSelected = Filters.SelectableWallboxesDataSource.Where(y => y.IsSelected).ToList();
                Filters.TransactionUserSelected = Filters.SelectableTransactionUserDataSource.Where(x => x.IsSelected).ToList();
                Filters.RfidsSelected = Filters.SelectableRfidsDataSource.Where(x => x.IsSelected).ToList();
                Filters.NotAuthenticatedTransaction = NotAuthenticatedTransaction;
                await Popup.CloseAsync(Filters);
            }
            else if (IsRfidFilterSelected)
            {
                InnerAddRfidFilter();
            }
            else if (IsUserFilterSelected)
            {
                InnerAddUserFilter();
            }
            else if (IsWallboxFilterSelected)
            {
                InnerAddWallboxFilter();
            }
        }

        /// <summary>
        /// On the main page, closes with the copy taken on entry so the caller gets its earlier
        /// filters back. On a sub-page, reverts that page's selection instead. Any state other than
        /// main, user or RFID falls to the wallbox cancel.
        /// </summary>
        public override async Task NavigateBack()
        {
            if (IsMainFilterSelected)
                await Popup.CloseAsync(InputFilters);
            else if (IsUserFilterSelected)
                InnerCancelUserFilter();
            else if (IsRfidFilterSelected)
                InnerCancelRfidFilter();
            else
                InnerCancelWallboxFilter();
        }

        /// <summary>
        /// Replaces the data source with a new collection built from the snapshot taken by
        /// InnerShowWallboxFilterPage, so toggles made on the page are discarded. The summary
        /// string is not touched.
        /// </summary>
        private void InnerCancelWallboxFilter()
        {
            Filters.SelectableWallboxesDataSource = new ObservableCollection<SelectableWallboxDto>(InnerWallboxInputFilters.DeepCopy());
            InnerShowMainFilterPage();
        }

        private void InnerCancelRfidFilter()
        {
            Filters.SelectableRfidsDataSource = new ObservableCollection<SelectableRfidDto>(InnerRfidInputFilters.DeepCopy());
            InnerShowMainFilterPage();
        }

        /// <summary>
        /// Also restores the not-authenticated option, since the user page edits it together with
        /// the user list.
        /// </summary>
        private void InnerCancelUserFilter()
        {
            NotAuthenticatedTransaction = InnerNotAuthenticatedTransaction;
            Filters.SelectableTransactionUserDataSource = new ObservableCollection<SelectableTransactionUserDto>(InnerUserInputFilters.DeepCopy());
            InnerShowMainFilterPage();
        }

        /// <summary>
        /// Takes the snapshot before switching pages, so a later cancel restores the state from
        /// when the page was entered. All four flags are set so that exactly one is true.
        /// </summary>
        private void InnerShowWallboxFilterPage()
        {
            InnerWallboxInputFilters = Filters.SelectableWallboxesDataSource.DeepCopy();
            IsWallboxFilterSelected = true;
            IsRfidFilterSelected = false;
            IsUserFilterSelected = false;
            IsMainFilterSelected = false;
        }

        /// <summary>
        /// Only switches the page flags. It does not snapshot or change any selection.
        /// </summary>
        private void InnerShowMainFilterPage()
        {
            IsWallboxFilterSelected = false;
            IsRfidFilterSelected = false;
            IsUserFilterSelected = false;
            IsMainFilterSelected = true;
        }

        private void InnerShowUserFilterPage()
        {
            InnerUserInputFilters = Filters.SelectableTransactionUserDataSource.DeepCopy();
            InnerNotAuthenticatedTransaction = NotAuthenticatedTransaction;
            IsWallboxFilterSelected = false;
            IsUserFilterSelected = true;
            IsMainFilterSelected = false;
            IsRfidFilterSelected = false;
        }

        private void InnerShowRfidFilterPage()
        {
            InnerRfidInputFilters = Filters.SelectableRfidsDataSource.DeepCopy();
            IsWallboxFilterSelected = false;
            IsUserFilterSelected = false;
            IsMainFilterSelected = false;
            IsRfidFilterSelected = true;
        }
    }
}
