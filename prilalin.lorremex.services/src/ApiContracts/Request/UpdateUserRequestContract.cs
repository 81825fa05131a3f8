/*
 * Carries a user's profile, consent and type fields for IUserApiResource.UpdateUser. It has no
 * logic, and every string is null unless the caller sets it.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class UpdateUserRequestContract
    {
        public string Id { get; set; }
        public string IdentityId { get; set; }

        public string Email { get; set; }

        public string Name { get; set; }
        public string Surname { get; set; }

        public string Address { get; set; }
        public string Cap { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string Telefono { get; set; }
        public string Language { get; set; }
        public string Country { get; set; }

        public bool PrivacyAccepted { get; set; }

        public bool MarketingAccepted { get; set; }

        /// <summary>
        /// AppName defaults to App and UserType defaults to Undefined when not set, because both
        /// enums begin at 0 with those members.
        /// </summary>
        public PrivacyComponentContract AppName { get; set; }
    
        public UserTypeContract UserType { get; set; }

        public string VatNumber { get; set; }
    }
