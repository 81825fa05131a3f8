/*
 * Holds the filter state for a charge transaction list as bindable properties, whose change
 * notifications come from the CommunityToolkit source generator acting on the annotated private
 * fields. The date range, the wallbox, user and RFID selections and the unauthenticated flag
 * together decide IsAnyFilterSelected. Fields that feed it are marked so that assigning them also
 * raises a change notification for that computed property.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using prilalin.lorremex.common.Extensions;

namespace prilalin.lorremex.common.Dtos
{
    public partial class ChargesTransactionFilters : ObservableObject
    {

        /// <summary>
        /// Has no backing field, so bound views see a new value only through the
        /// NotifyPropertyChangedFor attributes on the fields it reads.
        /// </summary>
        public bool IsAnyFilterSelected
        {
            get
            {
                // Compares calendar days only, ignoring time: with Start at today 00:00, End at
                // today 23:59, no selections and the flag off, the result is false.
                if (!this.Start.Year.Equals(DateTime.Now.Year) ||
                   !this.Start.Month.Equals(DateTime.Now.Month) ||
                   !this.Start.Day.Equals(DateTime.Now.Day) ||
                   !this.End.Year.Equals(DateTime.Now.Year) ||
                   !this.End.Month.Equals(DateTime.Now.Month) ||
                   !this.End.Day.Equals(DateTime.Now.Day) ||
                    this.WallboxSelected.SafeAny() ||
                    this.NotAuthenticatedTransaction ||
                    this.TransactionUserSelected.SafeAny() ||
                    this.RfidsSelected.SafeAny())
                    return true;

                return false;
            }
        }
        /// <summary>
        /// These flags, like the Enabled flags below, play no part in IsAnyFilterSelected.
        /// </summary>
        [ObservableProperty]
        private bool _active;

        [ObservableProperty]
        private bool _isFiltered;

        [ObservableProperty]
        private bool _isRemoved;

        [ObservableProperty]
        private bool _dateEnabled;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsAnyFilterSelected))]
        private DateTime _start;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsAnyFilterSelected))]
        private DateTime _end;

        [ObservableProperty]
        private bool _wallboxEnabled;

        /// <summary>
        /// Holds the choices offered, while the matching Selected list holds what was picked and
        /// alone affects IsAnyFilterSelected.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<SelectableWallboxDto> _selectableWallboxesDataSource = new ObservableCollection<SelectableWallboxDto>();

        /// <summary>
        /// Only assigning a new list through the generated property raises notifications, so adding
        /// to the existing list leaves IsAnyFilterSelected stale for bound views.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsAnyFilterSelected))]
        private List<SelectableWallboxDto> _wallboxSelected;

        [ObservableProperty]
        private bool _userEnabled;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsAnyFilterSelected))]
        private bool _notAuthenticatedTransaction;

        [ObservableProperty]
        private ObservableCollection<SelectableTransactionUserDto> _selectableTransactionUserDataSource = new ObservableCollection<SelectableTransactionUserDto>();

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsAnyFilterSelected))]
        private List<SelectableTransactionUserDto> _transactionUserSelected;

        [ObservableProperty]
        private bool _rfidEnabled;

        [ObservableProperty]
        private ObservableCollection<SelectableRfidDto> _selectableRfidsDataSource = new ObservableCollection<SelectableRfidDto>();
        
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsAnyFilterSelected))]
        private List<SelectableRfidDto> _rfidsSelected;


    }
}
