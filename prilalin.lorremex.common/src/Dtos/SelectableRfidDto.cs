/*
 * Pairs an RfidDto with a selection flag, both exposed as change-notifying generated properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace prilalin.lorremex.common.Dtos
{
    public partial class SelectableRfidDto : ObservableObject
    {
        [ObservableProperty]
        private RfidDto _rfid;

        [ObservableProperty]
        private bool _isSelected;
    }
}
