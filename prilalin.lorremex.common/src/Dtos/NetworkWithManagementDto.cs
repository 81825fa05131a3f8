/*
 * Extends a network with the caller's admin flag and pending-maintenance and visibility flags, all
 * observable; IsVisible starts true.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace prilalin.lorremex.common.Dtos
{
    public partial class NetworkWithManagementDto : NetworkDto
    {
        [ObservableProperty]
        private bool _iamAdmin;
        [ObservableProperty]
        private bool _isPendingMaintenance;
        [ObservableProperty]
        private bool _isVisible = true;
    }
}
