/*
 * Pairs a weekday with a selected flag; the toolkit generates Selected and Day properties that
 * raise change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace prilalin.lorremex.common.Dtos
{
    /// <inheritdoc/>
    public partial class DayDto : ObservableObject
    {
        #region properties

        [ObservableProperty]
        private bool _selected;
        [ObservableProperty]
        private DayOfWeek _day;

        #endregion
    }
}
