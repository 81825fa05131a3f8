/*
 * Request body for creating a network: admin user, name, optional address fields, grid phase and
 * power limits, and optional photovoltaic, Arera and time zone settings.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class InsertNetworkRequestContract
{
    #region Properties
    public string AdminUser { get; set; }

    /// <summary>
    /// null! only silences nullable warnings; Name is still null until it is assigned.
    /// </summary>
    public string Name { get; set; } = null!;

    public string? Address { get; set; }

    public string? City { get; set; }

    public string? ZipCode { get; set; }

    public string? Country { get; set; }

    public bool GridIsThreePhase { get; set; }

    public uint SupplyMaxPower { get; set; }

    public uint ChargersMaxPower { get; set; }

    public bool? IsPhotovoltaic { get; set; }

    public bool? IsPhotovoltaicThreePhase { get; set; }

    public bool? Arera { get; set; }
    
    public string? TimeZone { get; set; }

    #endregion
}
