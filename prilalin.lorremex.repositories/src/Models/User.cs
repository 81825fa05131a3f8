using prilalin.lorremex.common.Requests;
using prilalin.lorremex.common.Dtos;
using SQLite;

namespace prilalin.lorremex.repositories.Models;

/// <summary>
/// The signed-in user as stored locally; EntityId is the backend id, IdentityId the identity
/// server's subject.
/// </summary>
public class User : IAmAModel
{
    [PrimaryKey, AutoIncrement]
    public int? Id { get; set; }
    public string EntityId { get; set; }
    public string IdentityId { get; set; }
    public string Email { get; set; }
    public string Name { get; set; }
    public string Surname { get; set; }
    public string Address { get; set; }
    public string Cap { get; set; }
    public string City { get; set; }
    public string Province { get; set; }
    public string Country { get; set; }
    public string Telefono { get; set; }
    public string Language { get; set; }
    public bool SuperAdmin { get; set; }
    public bool? PrivacyAccepted { get; set; }
    public bool? MarketingAccepted { get; set; }
    public UserTypeDto UserType { get; set; }
    public string VatNumber { get; set; }
    public PrivacyComponent? AppName { get; set; }

    /// <summary>
    /// True once the row holds what the backend returned.
    /// </summary>
    public bool Delivered { get; set; }
    public DateTime Updated { get; set; }
}
