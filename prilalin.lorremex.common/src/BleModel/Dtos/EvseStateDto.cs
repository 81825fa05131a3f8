/*
 * Wraps one EVSEState in an observable object, so bound views refresh when EvseState is
 * reassigned.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace prilalin.lorremex.common.BleModel.Dtos
{
    public partial class EvseStateDto : ObservableObject
    {
        [ObservableProperty]
        private EVSEState _evseState;

        public EvseStateDto(EVSEState evseState)
        {
            EvseState = evseState;
        }
    }
}
