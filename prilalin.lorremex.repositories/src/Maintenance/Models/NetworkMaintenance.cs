using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.repositories.Models;
using SQLite;

namespace prilalin.lorremex.repositories.Maintenance.Models;

/// <summary>
/// A network locked for maintenance and edited on this phone; AssetId is the backend network id.
/// </summary>
public class NetworkMaintenance : IAmAModel
{
    [PrimaryKey, AutoIncrement]
    public int? Id { get; set; }
    public string Uid { get; set; }
    public string AssetId { get; set; }
    public MaintenanceStage Stage { get; set; }
    public string DisplayName { get; set; }
    public NetworkType NetworkType { get; set; }
    public bool GridIsThreePhase { get; set; }
    public uint SupplyMaxPower { get; set; }
    public uint ChargersMaxPower { get; set; }
    public bool IsPhotovoltaic { get; set; }
    public bool IsPhotovoltaicThreephase { get; set; }
    public bool IsAccumulation { get; set; }
    public uint PhotovoltaicPeakPower { get; set; }
    public uint AccumulationMaxPower { get; set; }
    public bool Arera { get; set; }
    public byte SlaveNumber { get; set; }
    public string TimeZone { get; set; }

    /// <summary>
    /// A maintenance still in progress is being edited and is not synchronised; a finalized one is
    /// pushed, a junk one released.
    /// </summary>
    public bool IsSynchronizationNeeded() => Stage != MaintenanceStage.InProgress;
}
