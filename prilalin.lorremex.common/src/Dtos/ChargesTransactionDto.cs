/*
 * Observable data object for one charging session, whose generated properties raise change
 * notifications so bound views refresh. Read-only values (duration, kWh figures, displayed cost)
 * are computed from stored fields, and NotifyPropertyChangedFor links make a change to a source
 * field also announce the value computed from it. Charge time goes through a custom JSON
 * converter.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Text.Json.Serialization;
using prilalin.lorremex.common.Helpers;

namespace prilalin.lorremex.common.Dtos
{
    public partial class ChargesTransactionDto : ObservableObject
    {
        /// <summary>
        /// While EndDate is null the duration is zero; with a start of 10:00 and an end of 11:30 it
        /// is 1 hour 30 minutes.
        /// </summary>
        public TimeSpan Duration => EndDate.HasValue ? EndDate.Value.Subtract(StartDate) : TimeSpan.Zero;
        [ObservableProperty] private bool _userOwnsWb;
        [ObservableProperty] private bool _isInstantDelivery;
        [ObservableProperty] private string? _evseName;
        [ObservableProperty] private string? _serialNumber;
        [ObservableProperty, NotifyPropertyChangedFor(nameof(TotEnergyInKwh))] private int _totEnergy;
        [ObservableProperty, NotifyPropertyChangedFor(nameof(AveragePowInKwh))] private int _averagePow;
        /// <summary>
        /// Decimal.Divide keeps the fraction, so an AveragePow of 12500 gives 12.5.
        /// </summary>
        public decimal AveragePowInKwh => Decimal.Divide(AveragePow, 1000);
        public decimal TotEnergyInKwh => Decimal.Divide(TotEnergy, 1000);

        [ObservableProperty]
        [property: JsonConverter(typeof(TimeSpanFromSecondsConverter))]
        private TimeSpan _chargeTime;

        [ObservableProperty] private bool? _isAdmin;
        [ObservableProperty] private string? _evseId;
        [ObservableProperty] private string? _user;
        [ObservableProperty] private string? _email;
        [ObservableProperty] private string? _uid;
        [ObservableProperty] private AuthenticationStatus _authenticationStatus;
        [ObservableProperty] private SessionType _sessionType;
        [ObservableProperty] private string? _networkName;
        [ObservableProperty] private string? _rfidSerialNumber;
        [ObservableProperty] private DateTime _startDate;
        [ObservableProperty, NotifyPropertyChangedFor(nameof(Duration))] private DateTime? _endDate;
        [ObservableProperty] private string? _status;
        [ObservableProperty] private long _startTs;
        [ObservableProperty] private long? _endTs;
        [ObservableProperty] private bool _evseInfoBoxEvseNameVisible;

        /// <summary>
        /// CostToDisplay divides this stored value by 1,000,000, so 2,500,000 is shown as 2.5.
        /// </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(CostToDisplay))]
        private long _computedEnergyCostMulByThousand = 0;

        [ObservableProperty,
         NotifyPropertyChangedFor(nameof(IsSmartTariffSessionCoherent)),
         NotifyPropertyChangedFor(nameof(CostToDisplay))]
        private SmartTariffSessionDto? _smartTariffSession;

        [ObservableProperty]
        private DateTime _telemetryDate;

        [ObservableProperty] private string _sessionTypeString;

        public decimal? CostToDisplay
        {
            get
            {
                // The scaled computed cost is used unless a smart tariff session exists and is in
                // the Coherent state. The null-forgiving operator relies on that check having
                // confirmed the session is not null.
                if (!IsSmartTariffSessionCoherent)
                    return decimal.Divide(ComputedEnergyCostMulByThousand, 1000000);
                else
                    return SmartTariffSession!.SmartTariffEurCost;
            }
        }

        public bool IsSmartTariffSessionCoherent => SmartTariffSession != null && SmartTariffSession.State == SmartTariffSessionState.Coherent;

        [ObservableProperty]
        private long _kWH;

        [ObservableProperty]
        private string? _authenticationStatusString;

        /// <summary>
        /// Lists the name and current value of six display fields in one string.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(EvseName)}: {EvseName}, {nameof(SerialNumber)}: {SerialNumber}, {nameof(ChargeTime)}: {ChargeTime}, {nameof(StartDate)}: {StartDate}, {nameof(AuthenticationStatusString)}: {AuthenticationStatusString}, {nameof(TotEnergyInKwh)}: {TotEnergyInKwh}";
        }
    }
}
