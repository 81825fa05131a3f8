using SQLite;

namespace prilalin.lorremex.repositories.Models.OfflineEditModels;

/// <summary>
/// A network's name and address edited offline, waiting to be sent.
/// </summary>
public class NetworkRegistryToUpload : IAmAModel
{
    [PrimaryKey, AutoIncrement]
    public int? Id { get; set; }
    public string Uid { get; set; }
    public string DisplayName { get; set; }
    public string Address { get; set; }
    public string City { get; set; }
    public string ZipCode { get; set; }
    public string Country { get; set; }
    public string TimeZone { get; set; }
    public DateTime Updated { get; set; }
}
