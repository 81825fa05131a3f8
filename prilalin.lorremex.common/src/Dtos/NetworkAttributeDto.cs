/*
 * Holds the editable settings of one network: location, grid and supply limits, photovoltaic and
 * storage flags, eco-mode schedule and tariff options. Each private field marked
 * ObservableProperty gets a generated public property that raises PropertyChanged, so UI bindings
 * follow edits; changing SupplyMaxPower also raises a change for SupplyMaxPowerFmt.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using prilalin.lorremex.common.Dtos.Types;

namespace prilalin.lorremex.common.Dtos
{
    public partial class NetworkAttributeDto : ObservableObject
    {
        [ObservableProperty]
        private string _displayName;
        [ObservableProperty]
        private string _address;
        [ObservableProperty]
        private string _city;
        [ObservableProperty]
        private string _zipCode;
        [ObservableProperty]
        private string _country;
        [ObservableProperty]
        private NetworkType _networkType;
        [ObservableProperty]
        private bool _gridIsThreePhase;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SupplyMaxPowerFmt))]
        private uint _supplyMaxPower;
        [ObservableProperty]
        private uint _chargersMaxPower;
        [ObservableProperty]
        private bool _isPhotovoltaic;
        [ObservableProperty]
        private bool _isPhotovoltaicThreePhase;
        [ObservableProperty]
        private uint _photovoltaicPeakPower;
        [ObservableProperty]
        private bool _isAccumulation;
        [ObservableProperty]
        private uint _accumulationMaxPower;
        [ObservableProperty]
        private bool _arera;
        [ObservableProperty]
        private DateTime _updated;
        [ObservableProperty]
        private bool _isDeleted;
        [ObservableProperty]
        private bool _smartTariffEnabled;
        [ObservableProperty]
        private byte _slaveNumber;
        [ObservableProperty]
        private string _timeZone;
        [ObservableProperty]
        private bool _ecoModeEnabled;
        [ObservableProperty]
        private EcoModeType _ecoModeType;
        [ObservableProperty]
        private IEnumerable<EcoScheduleDto> _ecoSchedule;
        [ObservableProperty]
        private bool _selfConsumptionEnabledOutOfTimeSlot;
        [ObservableProperty]
        private short _energyCostMulByThousand;

        /// <summary>
        /// Turns the stored value into kilowatts with one decimal, e.g. 7400 gives 7.4 and shows
        /// "7.4 kW"; the decimal separator follows the current culture.
        /// </summary>
        public string SupplyMaxPowerFmt => $"{Math.Round((double)SupplyMaxPower / 1000, 1)} kW";

        /// <summary>
        /// MemberwiseClone copies field values only, so the copy shares the same EcoSchedule
        /// sequence object with the original, while value fields and immutable strings stay
        /// independent.
        /// </summary>
        public NetworkAttributeDto CreateDeepCopy()
        {
            return (NetworkAttributeDto)MemberwiseClone();
        }
    }
}
