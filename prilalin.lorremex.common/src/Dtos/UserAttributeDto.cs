/*
 * Carries a user's profile: identity id, name, address fields, phone, language, country, user type
 * and VAT number, plus admin, debug, privacy and marketing flags.
 */
using prilalin.lorremex.common.Requests;

namespace prilalin.lorremex.common.Dtos;

public class UserAttributeDto
{
    public string IdentityId { get; set; }
    public string Name { get; set; }
    public string Surname { get; set; }
    public string Address { get; set; }
    public string Cap { get; set; }
    public string City { get; set; }
    public string Province { get; set; }
    public string Telefono { get; set; }
    public DateTime Updated { get; set; }
    public string Language { get; set; }
    public string Country { get; set; }
    public bool SuperAdmin { get; set; }
    public bool IsDebuggable { get; set; }
    /// <summary>
    /// Nullable, so null tells no answer recorded apart from an explicit false.
    /// </summary>
    public bool? PrivacyAccepted { get; set; }
    public bool? MarketingAccepted { get; set; }
    /// <summary>
    /// Nullable as well: null means no app component was set.
    /// </summary>
    public PrivacyComponent? AppName { get; set; }
    public UserTypeDto UserType { get; set; }
    public string VatNumber { get; set; }
}
