/*
 * Smart tariff state of a session with a completion flag and nullable euro costs and saving
 * percentage.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.services.ApiContracts;

public class SmartTariffSessionContract
{
    public SmartTariffSessionState State { get; set; }
    public bool SessionCompleted { get; set; }
    public decimal? SmartTariffEurCost { get; set; }
    public decimal? PossibleStandardEurCost { get; set; }
    public decimal? SavingPercentage { get; set; }
}
