/*
 * Extends the observable EVSE state with why charging is suspended and which system error is
 * active, each raising its own change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using prilalin.lorremex.common.Extensions;

namespace prilalin.lorremex.common.BleModel.Dtos
{
    public partial class EvseStateVerboseDto : EvseStateDto
    {
        [ObservableProperty]
        private EVSEChargeSuspReason _eVSEChargeSuspReason;

        [ObservableProperty]
        private EVSESystemErrors _evseSystemErrors;

        /// <summary>
        /// Leaves the reason and the error at their zero defaults, Unknown and None.
        /// </summary>
        public EvseStateVerboseDto(EVSEState evseState) : base(evseState)
        {
        }

        public EvseStateVerboseDto(EVSEState evseState, EVSEChargeSuspReason eVSEChargeSuspReason, EVSESystemErrors eVSESystemErrors) : base(evseState)
        {
            EVSEChargeSuspReason = eVSEChargeSuspReason;
            EvseSystemErrors = eVSESystemErrors;
        }

        /// <summary>
        /// Worked out from EvseState on each read; no change notification is raised under this
        /// name.
        /// </summary>
        public bool IsCharging => EvseState.IsCharging();
    }
}
