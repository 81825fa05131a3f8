/*
 * Backs a popup that charts one charge transaction's power over time. On navigation it takes a
 * ChargesTransactionDto and fills the header fields: title, authorizer, local start and end,
 * duration and authorization method. It then fetches the session's telemetry, trimmed by
 * TrimByTolerance, and adds a synthetic point when that telemetry carries less energy than the
 * transaction total. Last, it sets the X and Y axis limits. ColorPopup is white while loading and
 * turns transparent when loading ends, even after an error.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Graphics;

namespace prilalin.lorremex.Features.TelemetryChart;

public partial class TelemetryChartViewModel : BaseViewModel
{
    #region Fields

    private readonly ITelemetryService _telemetryService;
    private readonly IRfidService _rfidService;

    [ObservableProperty] private ObservableCollection<ChargeSessionDto>? _telemetries;
    /// <summary>
    /// The Min/Max pairs bound the whole scrollable axis range, while the Visual pairs set the
    /// window first shown; SetVisualLimits assigns all of them.
    /// </summary>
    [ObservableProperty] private DateTime _minValue;
    [ObservableProperty] private DateTime _minVisualValue;
    [ObservableProperty] private DateTime _maxValue;
    [ObservableProperty] private DateTime _maxVisualValue;
    [ObservableProperty] private decimal _minYValue;
    [ObservableProperty] private decimal _minYVisualValue;
    [ObservableProperty] private decimal _maxYValue;
    [ObservableProperty] private decimal _maxYVisualValue;
    [ObservableProperty] private string _title;
    [ObservableProperty] private ChargesTransactionDto _chargesTransactionDto;
    [ObservableProperty] private Color _colorPopup = Colors.White;
    [ObservableProperty] private string _authorizationMethod;
    [ObservableProperty] private string _userAuthorizer;
    [ObservableProperty] private DateTime _adjustedStartTime;
    [ObservableProperty] private DateTime _adjustedEndTime;
    [ObservableProperty] private string _duration;

    #endregion

    #region Constructor

    public TelemetryChartViewModel(ITelemetryService telemetryService,
        ISendMessages sender,
        IConnectionService connectionService,
        IRfidService rfidService)
        : base(sender, connectionService)
    {
        _telemetryService = telemetryService;
        _rfidService = rfidService;
    }

    #endregion

    #region Commands

    /// <summary>
    /// With concurrent execution disabled, the command cannot run again while a Pop is still
    /// awaiting.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task CloseAsync()
    {
        await Pop();
    }

    #endregion

    #region OnNavigated methods

    public override async Task OnNavigatedTo(object parameters)
    {
        // The cast runs outside the try block, so a parameter of another type throws here rather
        // than reaching ManageExceptionAsync.
        ChargesTransactionDto = (ChargesTransactionDto)parameters;
        ColorPopup = Colors.White;
        await LoadTelemetry();
    }

    #endregion

    #region Methods

    private async Task LoadTelemetry()
    {
        try
        {
            SetBusy();
            LoadTitle();
            UserAuthorizer = !string.IsNullOrEmpty(ChargesTransactionDto.User)
                ? ChargesTransactionDto.User
                : Localizator.Instance[LocalizationKeys.NA];
            AdjustedStartTime = ChargesTransactionDto.StartDate.ToLocalTime();
            if (ChargesTransactionDto.EndDate.HasValue)
            {
                AdjustedEndTime = ChargesTransactionDto.EndDate.Value.ToLocalTime();
                // The duration uses the raw dates, not the local copies; for example, 1 h 5 min
                // formats as "01h 05m". Without an end date, AdjustedEndTime and Duration keep
                // their previous values.
                var duration = ChargesTransactionDto.EndDate.Value - ChargesTransactionDto.StartDate;
                Duration = $"{duration.Hours:D2}h {duration.Minutes:D2}m";
            }

            // RFID applies when there is no email but a tag serial is present, and the tag's name
            // is shown only if the lookup finds it. Otherwise a user means the app portal, and a
            // TestNoAuth session with neither user nor email means free charging; any other case
            // leaves the method unchanged.
            if (string.IsNullOrEmpty(ChargesTransactionDto.Email) && !string.IsNullOrEmpty(ChargesTransactionDto.RfidSerialNumber))
            {
                var idTag = await _rfidService.GetRfidBySerialNumber(ChargesTransactionDto.RfidSerialNumber);
                if (idTag != null)
                {
                    AuthorizationMethod = idTag.Name;
                }
            }
            else if (!string.IsNullOrEmpty(ChargesTransactionDto.User))
            {
                AuthorizationMethod = Localizator.Instance[LocalizationKeys.AppPortal];
            }
            else if (string.IsNullOrEmpty(ChargesTransactionDto.User) && string.IsNullOrEmpty(ChargesTransactionDto.Email)
                                                                      && ChargesTransactionDto.SessionType ==
                                                                      SessionType.TestNoAuth)
            {
                AuthorizationMethod = Localizator.Instance[LocalizationKeys.FreeCharging];
            }


            var transactions = await GetDisplayableTransactions();

            // A null result from the service means no telemetry could be obtained for this
            // wallbox, so the user is warned and the popup closes.
            if (transactions == null)
            {
                await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["WallboxNotAvailableOnTb"], Localizator.Instance["Ok"]);
                await Pop();
                return;
            }

            // Materialising once keeps the enumerable from being evaluated twice, once for the
            // collection and once for FirstOrDefault.
            var chargeSessionDtos = transactions as ChargeSessionDto[] ?? transactions.ToArray();
            Telemetries = new ObservableCollection<ChargeSessionDto>(chargeSessionDtos);

            // This must run after Telemetries is set and before SetVisualLimits, so the axis
            // limits include any synthetic point.
            CreateAdditionalTelemetryIfNeeded();

            // The phase flag comes from the first point only; with no points it is false, which
            // selects the 7.4 kW cap.
            SetVisualLimits(chargeSessionDtos.FirstOrDefault()?.CurrentlyChargingInThreePhase ?? false);
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, showAlert: true);
        }
        finally
        {
            SetNotBusy();
            ColorPopup = Colors.Transparent;
        }
    }

    private void LoadTitle()
    {
        Title = ChargesTransactionDto.IsInstantDelivery
            ? Localizator.Instance[LocalizationKeys.CurrentDeliveryTrend]
            : Localizator.Instance[LocalizationKeys.SessionData];
    }

    private async Task<IEnumerable<ChargeSessionDto>?> GetDisplayableTransactions()
    {
        var transactions = await _telemetryService.GetEvseRechargeSessionsDetails(ChargesTransactionDto.SerialNumber,
            ChargesTransactionDto.StartTs);

        return transactions?.TrimByTolerance();
    }

    private void CreateAdditionalTelemetryIfNeeded()
    {
        // For example, points summing 8000 Wh against a TotEnergy of 10000 add one 2000 Wh point
        // 15 minutes after the last point. With no points, a single point at the session start
        // carries the full total, and if the sum already reaches the total, nothing is added.
        var totalDeliveryOnTelemetriesPower = Telemetries.Sum(x => x.DeliveredEnergyAsWattHour);

        // When telemetry are not available or not related to the whole session, a custom one is created from session data
        if (totalDeliveryOnTelemetriesPower < (decimal)ChargesTransactionDto.TotEnergy)
        {
            Telemetries.Add(new ChargeSessionDto
            {
                StartTime = Telemetries.Count == 0 ? ChargesTransactionDto.StartDate : Telemetries.Last().StartTime.AddMinutes(15),
                DeliveredEnergyAsWattHour = (decimal)ChargesTransactionDto.TotEnergy -
                                            Telemetries.Sum(x => x.DeliveredEnergyAsWattHour),
                ChargeTime = Telemetries.Count == 0 ? ChargesTransactionDto.ChargeTime : Telemetries.Last().ChargeTime.Add(TimeSpan.FromMinutes(15))
            });
        }
    }

    private void SetVisualLimits(bool evseIsThreePhase)
    {
        if (!Telemetries.Any())
        {
            return;
        }

        // Telemetries is ordered by the service, so First and Last give the earliest and latest
        // points.
        var lastTransactionDataPoint = Telemetries.Last();

        // Start is shifted by 5 minute because plot has an anomaly when the first element is on the left border
        var minDateTime = Telemetries.First().ChargeTimeFormatted.Subtract(TimeSpan.Parse("00:05"));
        // For example, a first point at 00:10 gives a minimum of 00:05 and a visible maximum of
        // 05:05. A last point at 06:00 raises MaxValue to 06:00, so the chart can scroll past the
        // five-hour window.
        var maxDateTimeForFiveHoursAwayFromStart = minDateTime.AddHours(5);
       
        var maxDateTimeForFiveHoursPlusMoreMinutes =
            lastTransactionDataPoint.ChargeTimeFormatted > maxDateTimeForFiveHoursAwayFromStart
                ? lastTransactionDataPoint.ChargeTimeFormatted
                : maxDateTimeForFiveHoursAwayFromStart;

        // Minimum and maximum of X limits
        MinValue = minDateTime;
        MaxValue = maxDateTimeForFiveHoursPlusMoreMinutes;

        // Visible limits of X
        MinVisualValue = minDateTime;
        MaxVisualValue = maxDateTimeForFiveHoursAwayFromStart;

        // Minimum and maximum power obtainable by the single charging station: 7.4 kW on single phase or 22 kW in three phase
        MinYValue = 0;
        MinYVisualValue = 0;
        // This adds 10% headroom to the peak, so a 10 kW peak becomes 11 kW. Against the caps,
        // that yields 22 kW for three-phase and 11 kW for single-phase, whichever is larger.
        var sessionMaxPower = Telemetries.Max(x => x.ChargeEnergyInKw) + Telemetries.Max(x => x.ChargeEnergyInKw) * 0.1m;
        var evseMaxPower = evseIsThreePhase ? 22m : 7.4m;
        MaxYVisualValue = Math.Max(sessionMaxPower, evseMaxPower);
        // Matching the overall maximum to the visible one leaves no vertical range to scroll.
        MaxYValue = MaxYVisualValue;
    }

    #endregion
}
