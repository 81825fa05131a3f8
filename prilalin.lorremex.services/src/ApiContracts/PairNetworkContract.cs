/*
 * Holds a network's ids and type, grid phase, supply and charger power limits, photovoltaic and
 * accumulation settings, Arera flag and number of slaves.
 */
using prilalin.lorremex.common.Dtos.Types;

namespace prilalin.lorremex.services.ApiContracts;

public class PairNetworkContract
{
    public string Id { get; set; }

    public string Uid { get; set; }

    public NetworkType NetworkType { get; set; }

    public bool GridIsThreePhase { get; set; }

    public uint SupplyMaxPower { get; set; }

    public uint ChargersMaxPower { get; set; }

    public bool IsPhotovoltaic { get; set; }

    public bool IsPhotovoltaicThreePhase { get; set; }

    public bool IsAccumulation { get; set; }

    public uint AccumulationMaxPower { get; set; }

    public bool Arera { get; set; }

    public byte SlaveNumber { get; set; }
}
