using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.User;

/// <summary>
/// What the forms of the user tab must hold before they are saved: the profile (name, surname,
/// email, country, language, the ZIP code for EU countries and a VAT number for installers), the
/// vehicle (a name and a battery size) and a day of the vehicle's charge plan (a time together
/// with a percentage). Each method gives the resource key of the message for the first rule that
/// is broken, or null when every rule is kept; the profile rules answer yes or no, since the
/// profile page picks its message itself.
/// </summary>
public static class UserRules
{
    /// <summary>
    /// The required fields of the profile. Being an installer lets no empty field through: the VAT
    /// number is an extra rule (<see cref="InstallerHasVatNumber"/>), not a replacement.
    /// </summary>
    public static bool ProfileFieldsAreFilled(UserDto user, bool hasToSetCap, CountryDto country, LanguageDto language)
    {
        return !string.IsNullOrEmpty(user?.UserAttribute?.Name) &&
               !string.IsNullOrEmpty(user.UserAttribute.Surname) &&
               !string.IsNullOrEmpty(user.Email) &&
               (!hasToSetCap || !string.IsNullOrEmpty(user.UserAttribute.Cap)) &&
               country != null &&
               language != null;
    }

    /// <summary>
    /// An installer needs a VAT number; any other user type needs none.
    /// </summary>
    public static bool InstallerHasVatNumber(bool isInstaller, string vatNumber)
    {
        return !isInstaller || !string.IsNullOrEmpty(vatNumber);
    }

    public static string VehicleBrokenRule(string name, long kwh)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return "VehicleNameRequired";
        }

        // The battery size is a whole number of kWh, so 1 is the smallest accepted.
        if (kwh <= 0)
        {
            return "VehicleKWhRequired";
        }

        return null;
    }

    /// <summary>
    /// A day of the charge plan is either empty or has both a time and a percentage; a day with
    /// only one of them cannot be planned.
    /// </summary>
    public static string ChargeSettingBrokenRule(TimeSpan? time, long? percentage)
    {
        if (time.HasValue != percentage.HasValue)
        {
            return "VehicleChargeSettingIncomplete";
        }

        if (percentage is < 1 or > 100)
        {
            return "VehicleChargeSettingIncomplete";
        }

        return null;
    }
}
