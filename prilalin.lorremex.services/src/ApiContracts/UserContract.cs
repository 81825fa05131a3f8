/*
 * Represents a user profile with identity ids, contact and address fields, language, country,
 * admin and debug flags, consent choices, app name, user type and VAT number.
 */
using prilalin.lorremex.services.ApiContracts.Request;

namespace prilalin.lorremex.services.ApiContracts;

public class UserContract
{
	public string Id { get; set; }
	public string Email { get; set; }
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
	public bool? PrivacyAccepted { get; set; }
	public bool? MarketingAccepted { get; set; }
	public PrivacyComponentContract? AppName { get; set; }
	/// <summary>
	/// Declared without the ? that RegisterUserRequestContract uses for UserType, while AppName
	/// here keeps it.
	/// </summary>
	public UserTypeContract UserType { get; set; }
	public string VatNumber { get; set; }
}
