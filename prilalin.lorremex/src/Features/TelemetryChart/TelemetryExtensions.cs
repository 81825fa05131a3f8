using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Features.TelemetryChart;

public static class TelemetryExtensions
{
    /// <summary>
    /// Energy a 15-minute reading may carry and still count as "nothing delivered": the wallbox
    /// reports a few watt-hours of noise before the car draws and after it stops.
    /// </summary>
    public const decimal IdleEnergyToleranceWh = 10m;

    /// <summary>
    /// Drops the idle readings at the start and at the end of a session, so the chart begins with
    /// the first reading that delivered energy and ends with the last one. Idle readings between
    /// two deliveries stay, as they show a real pause. With no reading above the tolerance the
    /// result is empty.
    /// </summary>
    public static IEnumerable<ChargeSessionDto> TrimByTolerance(this IEnumerable<ChargeSessionDto> telemetries, decimal toleranceWh = IdleEnergyToleranceWh)
    {
        var readings = telemetries.OrderBy(x => x.StartTime).ToList();
        var first = readings.FindIndex(x => x.DeliveredEnergyAsWattHour > toleranceWh);
        if (first < 0)
        {
            return new List<ChargeSessionDto>();
        }

        var last = readings.FindLastIndex(x => x.DeliveredEnergyAsWattHour > toleranceWh);
        return readings.GetRange(first, last - first + 1);
    }

    /// <summary>
    /// Copies the filters for the filter popup, which edits the copy and hands back the original
    /// when the user closes it without confirming. The lists are new lists of copied items, so
    /// ticking an item in the copy leaves the original unticked.
    /// </summary>
    public static ChargesTransactionFilters DeepCopy(this ChargesTransactionFilters filters) => new()
    {
        Active = filters.Active,
        IsFiltered = filters.IsFiltered,
        IsRemoved = filters.IsRemoved,
        DateEnabled = filters.DateEnabled,
        Start = filters.Start,
        End = filters.End,
        WallboxEnabled = filters.WallboxEnabled,
        SelectableWallboxesDataSource = new(filters.SelectableWallboxesDataSource.DeepCopy()),
        WallboxSelected = filters.WallboxSelected?.DeepCopy(),
        UserEnabled = filters.UserEnabled,
        NotAuthenticatedTransaction = filters.NotAuthenticatedTransaction,
        SelectableTransactionUserDataSource = new(filters.SelectableTransactionUserDataSource.DeepCopy()),
        TransactionUserSelected = filters.TransactionUserSelected?.DeepCopy(),
        RfidEnabled = filters.RfidEnabled,
        SelectableRfidsDataSource = new(filters.SelectableRfidsDataSource.DeepCopy()),
        RfidsSelected = filters.RfidsSelected?.DeepCopy(),
    };

    public static List<SelectableWallboxDto> DeepCopy(this IEnumerable<SelectableWallboxDto> items) =>
        items.Select(x => new SelectableWallboxDto(x.WallboxType, x.SerialNumber, x.WallboxName, x.Network, x.IsSelected)).ToList();

    public static List<SelectableTransactionUserDto> DeepCopy(this IEnumerable<SelectableTransactionUserDto> items) =>
        items.Select(x => new SelectableTransactionUserDto { FullName = x.FullName, Email = x.Email, IsSelected = x.IsSelected }).ToList();

    /// <summary>
    /// The RFID card itself is shared: only the selection is copied.
    /// </summary>
    public static List<SelectableRfidDto> DeepCopy(this IEnumerable<SelectableRfidDto> items) =>
        items.Select(x => new SelectableRfidDto { Rfid = x.Rfid, IsSelected = x.IsSelected }).ToList();
}
