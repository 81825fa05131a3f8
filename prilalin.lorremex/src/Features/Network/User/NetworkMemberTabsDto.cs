/*
 * Holds one tab's state (which tab, its display title and whether it is selected) as observable
 * values, so a bound view updates whenever any of them changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace prilalin.lorremex.Features.Network.User
{
    #region NetworkMemberTabsDto
    public partial class NetworkMemberTabsDto : ObservableObject
    {
        #region Public

        public enum EnumNetworkMemberTab
        {
            Members,
            Rfids,
        }

        public  NetworkMemberTabsDto(EnumNetworkMemberTab idx, string title, bool isSelected)
        {
            Idx = idx;
            Name = title;
            IsSelected = isSelected;
        }

        /// <summary>
        /// The toolkit generates the public properties Idx, Name and IsSelected from these fields,
        /// and each raises change notifications; the constructor sets them through those
        /// properties.
        /// </summary>
        [ObservableProperty] private EnumNetworkMemberTab _idx;
        [ObservableProperty] private string _name;
        [ObservableProperty] private bool _isSelected;
        #endregion
    }
    #endregion
}
