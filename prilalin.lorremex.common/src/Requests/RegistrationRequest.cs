/*
 * A mutable set of account fields filled in by the caller; nothing here checks them. The consent
 * flags and user type are nullable, so an unset value stays null rather than becoming false or a
 * default.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.common.Requests;

/// <summary>
/// What a new user fills in to create an account.
/// </summary>
public class RegistrationRequest
{
    public string Email { get; set; }
    public string Name { get; set; }
    public string Surname { get; set; }
    public string Password { get; set; }
    public string Address { get; set; }
    public string Cap { get; set; }
    public string City { get; set; }
    public string Province { get; set; }
    public string Telefono { get; set; }
    public string Country { get; set; }
    public bool? PrivacyAccepted { get; set; }
    public bool? MarketingAccepted { get; set; }
    public UserTypeDto? UserType { get; set; }
    public string VatNumber { get; set; }
}
