/*
 * A plain data holder for a network's settings, using the same names as NetworkMaintenance plus
 * address, deletion and update fields; NetworkType comes from the imported common types.
 */
using prilalin.lorremex.common.Dtos.Types;

namespace prilalin.lorremex.repositories.Models;

/// <summary>
/// A flat copy of a network's attributes. It has no table; Updated is in Unix milliseconds.
/// </summary>
public class Network : IAmAModel
{
    /// <summary>
    /// Has no PrimaryKey attribute; it is here to satisfy IAmAModel.
    /// </summary>
    public int? Id { get; set; }
    public string Uid { get; set; }
    public string Location { get; set; }
    public string DisplayName { get; set; }
    public string Address { get; set; }
    public string City { get; set; }
    public string ZipCode { get; set; }
    public string Country { get; set; }
    public NetworkType NetworkType { get; set; }
    public bool GridIsThreePhase { get; set; }
    public uint SupplyMaxPower { get; set; }
    public bool IsPhotovoltaic { get; set; }
    public bool IsPhotovoltaicThreephase { get; set; }
    public bool IsAccumulation { get; set; }
    public uint PhotovoltaicPeakPower { get; set; }
    public uint AccumulationMaxPower { get; set; }
    public bool Arera { get; set; }
    public long Updated { get; set; }
    public bool IsDeleted { get; set; }
    public bool SelfConsumptionEnabledOutOfTimeSlot { get; set; }
    public byte SlaveNumber { get; set; }
    public string TimeZone { get; set; }
    /// <summary>
    /// A short, so the stored figure must stay within -32768 to 32767.
    /// </summary>
    public short EnergyCostMulByThousand { get; set; }
}
