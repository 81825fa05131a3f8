/*
 * Carries the fields of a network update request, which INetworkApiResource.UpdateNetwork sends.
 * It has no logic or validation of its own, so range checks must happen before the request is
 * sent.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

using common.Dtos.Types;

public class UpdateNetworkRequestContract
{
    // MANDATORY
    public string Uid { get; set; }
    public string DisplayName { get; set; }

    // MISC
    public string Address { get; set; }
    public string City { get; set; }
    public string ZipCode { get; set; }
    
    public string Country { get; set; }
    
    // INFRASTRUCTURE SETTINGS
    public NetworkType NetworkType { get; set; }

    public bool GridIsThreePhase { get; set; }
    /// <summary>
    /// The uint power fields cannot hold negative values, and each one is 0 when the caller does
    /// not set it.
    /// </summary>
    public uint SupplyMaxPower { get; set; }

    public uint ChargersMaxPower { get; set; }

    // PHOTOVOLTAIC SETTINGS

    public bool IsPhotovoltaic { get; set; }

    public bool IsPhotovoltaicThreePhase { get; set; }

    // ACCUMULATION SETTINGS

    public bool IsAccumulation { get; set; }

    public uint AccumulationMaxPower { get; set; }

    public uint PhotovoltaicPeakPower { get; set; }
    
    public bool Arera { get; set; }

    // SEMI-MANUAL SETTINGS

    public byte SlaveNumber { get; set; }

    public string TimeZone { get; set; }

    /// <summary>
    /// Being a short, this value is capped at 32767 and allows negative values, so the caller must
    /// keep its input within that range.
    /// </summary>
    public short EnergyCostMulByThousand { get; set; }
}
