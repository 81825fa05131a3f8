/*
 * Carries the fields for registering a user, all filled through a single constructor.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class RegisterUserRequestContract
{
	/// <summary>
	/// Copies each of the fifteen arguments into its matching property without any checks, so null
	/// or empty strings pass through unchanged.
	/// </summary>
	public RegisterUserRequestContract(string email, string name, string surname, string password, string address,
		string zipCode, string city, string province, string phone, string country, bool? privacyAccepted, bool? marketingAccepted, PrivacyComponentContract? appName,
		UserTypeContract? userType, string vatNumber)
	{
		Email = email;
		Name = name;
		Surname = surname;
		Password = password;
		Address = address;
		ZipCode = zipCode;
		City = city;
		Province = province;
		Phone = phone;
		Country = country;
		PrivacyAccepted = privacyAccepted;
		MarketingAccepted = marketingAccepted;
		AppName = appName;
		UserType = userType;
		VatNumber = vatNumber;
	}

	public string Email { get; set; }
	public string Name { get; set; }
	public string Surname { get; set; }
	public string Password { get; set; }
	public string Address { get; set; }
	public string ZipCode { get; set; }
	public string City { get; set; }
	public string Province { get; set; }
	public string Phone { get; set; }
	public string Country { get; set; }
	/// <summary>
	/// The consent flags are nullable, so null records that no choice was given, which a plain
	/// false could not express.
	/// </summary>
	public bool? PrivacyAccepted { get; set; }
	public bool? MarketingAccepted { get; set; }
	public PrivacyComponentContract? AppName { get; set; }
	public UserTypeContract? UserType { get; set; }
	public string VatNumber { get; set; }
}
