/*
 * Holds one user tab's id, label and selection flag as observable properties, so bound views
 * update when any of them changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace prilalin.lorremex.Features.User
{
    public partial class UserTabsDto : ObservableObject
    {
        public enum EnumUserTab
        {
            /// <summary>
            /// None is -1, so the named tabs number from zero: Telemetry 0, User 1, Vehicle 2.
            /// </summary>
            None = -1,
            Telemetry,
            User,
            Vehicle,
        }

        [ObservableProperty]
        private EnumUserTab _idx;

        [ObservableProperty]
        private string _name;

        [ObservableProperty] 
        private bool _isSelected;

        public UserTabsDto(EnumUserTab idx,
            string name,
            bool isSelected
        )
        {
            Idx = idx;
            Name = name;
            IsSelected = isSelected;
        }
    }
}
