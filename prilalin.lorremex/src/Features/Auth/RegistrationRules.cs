using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Requests;

namespace prilalin.lorremex.Features.Auth;

/// <summary>
/// What a registration must hold before it is sent: the same required fields as the user edit
/// (name, surname, email, country, and the ZIP code for EU countries), a VAT number for
/// installers, a password repeated in its confirmation, and the accepted privacy statement.
/// </summary>
public static class RegistrationRules
{
    /// <summary>
    /// The resource key of the message for the first rule the request breaks, or null when it
    /// keeps them all. The required fields are checked first, so an empty form gets the fields
    /// message.
    /// </summary>
    public static string FirstBrokenRule(RegistrationRequest request, string confirmPassword, bool hasToSetCap)
    {
        if (string.IsNullOrWhiteSpace(request.Name) ||
            string.IsNullOrWhiteSpace(request.Surname) ||
            string.IsNullOrWhiteSpace(request.Email) ||
            string.IsNullOrWhiteSpace(request.Country) ||
            (hasToSetCap && string.IsNullOrWhiteSpace(request.Cap)))
        {
            // The message mentions the ZIP code only when the chosen country requires one.
            return hasToSetCap ? "EditUserValidation" : "EditUserValidationNoCap";
        }

        // Technician is the installer type.
        if (request.UserType == UserTypeDto.Technician && string.IsNullOrWhiteSpace(request.VatNumber))
        {
            return "RegistrationValidationInstaller";
        }

        // The password is compared as typed: spaces count, and so does case.
        if (string.IsNullOrEmpty(request.Password) || request.Password != confirmPassword)
        {
            return "RegistrationValidationPassword";
        }

        if (request.PrivacyAccepted != true)
        {
            return "RegistrationValidationPrivacy";
        }

        return null;
    }
}
