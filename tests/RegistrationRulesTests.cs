/*
 * Checks RegistrationRules.FirstBrokenRule. It takes a registration request, the repeated password
 * and whether a ZIP code is required, and returns the message key of the first rule broken, or
 * null when none is. Each test starts from Filled, a request that passes, and breaks one thing, so
 * the key returned names that one rule. The missing-field rules report one of two keys chosen by
 * hasToSetCap. The installer, password and privacy rules each have a key of their own.
 */
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Requests;
using prilalin.lorremex.Features.Auth;
using Xunit;

namespace prilalin.lorremex.Tests;

public class RegistrationRulesTests
{
    /// <summary>
    /// With the repeat S3cret! and hasToSetCap true this request breaks nothing. The Undefined user
    /// type is what lets it pass without a VAT number.
    /// </summary>
    private static RegistrationRequest Filled() => new()
    {
        Email = "new.user@example.com",
        Name = "Ada",
        Surname = "Rossi",
        Password = "S3cret!",
        Cap = "20100",
        Country = "Italy",
        PrivacyAccepted = true,
        MarketingAccepted = false,
        UserType = UserTypeDto.Undefined
    };

    [Fact]
    public void CompleteFormKeepsEveryRule()
    {
        Assert.Null(RegistrationRules.FirstBrokenRule(Filled(), "S3cret!", hasToSetCap: true));
    }

    [Fact]
    public void PhoneAddressCityAndMarketingAreOptional()
    {
        var request = Filled();
        request.Telefono = null;
        request.Address = null;
        request.City = null;
        // Setting these four to null still gives null, so none of them is required.
        request.MarketingAccepted = null;

        Assert.Null(RegistrationRules.FirstBrokenRule(request, "S3cret!", hasToSetCap: true));
    }

    [Fact]
    public void EmptyFormGetsTheFieldsMessage()
    {
        var empty = new RegistrationRequest();

        // Password and repeat are missing too, yet the field key comes back, so the field check
        // runs before the password check.
        Assert.Equal("EditUserValidationNoCap", RegistrationRules.FirstBrokenRule(empty, null, hasToSetCap: false));
        Assert.Equal("EditUserValidation", RegistrationRules.FirstBrokenRule(empty, null, hasToSetCap: true));
    }

    [Theory]
    [InlineData(nameof(RegistrationRequest.Name))]
    [InlineData(nameof(RegistrationRequest.Surname))]
    [InlineData(nameof(RegistrationRequest.Email))]
    [InlineData(nameof(RegistrationRequest.Country))]
    public void EachRequiredFieldIsChecked(string field)
    {
        var request = Filled();
        // Two spaces, set by reflection on the named property, count as missing.
        typeof(RegistrationRequest).GetProperty(field)!.SetValue(request, "  ");

        Assert.Equal("EditUserValidationNoCap", RegistrationRules.FirstBrokenRule(request, "S3cret!", hasToSetCap: false));
    }

    [Fact]
    public void ZipCodeIsRequiredOnlyForEuropeanCountries()
    {
        var request = Filled();
        request.Cap = "";

        Assert.Equal("EditUserValidation", RegistrationRules.FirstBrokenRule(request, "S3cret!", hasToSetCap: true));
        Assert.Null(RegistrationRules.FirstBrokenRule(request, "S3cret!", hasToSetCap: false));
    }

    [Fact]
    public void InstallerNeedsVatNumber()
    {
        var request = Filled();
        request.UserType = UserTypeDto.Technician;

        Assert.Equal("RegistrationValidationInstaller", RegistrationRules.FirstBrokenRule(request, "S3cret!", hasToSetCap: true));

        request.VatNumber = "IT01234567890";
        // Once a VAT number is set, the technician request passes.
        Assert.Null(RegistrationRules.FirstBrokenRule(request, "S3cret!", hasToSetCap: true));
    }

    [Fact]
    public void PasswordMustBeGivenAndRepeated()
    {
        var request = Filled();

        // The repeat is compared case-sensitively: s3cret! against S3cret! fails.
        Assert.Equal("RegistrationValidationPassword", RegistrationRules.FirstBrokenRule(request, "s3cret!", hasToSetCap: true));
        Assert.Equal("RegistrationValidationPassword", RegistrationRules.FirstBrokenRule(request, null, hasToSetCap: true));

        request.Password = "";
        // An empty password fails even when the repeat matches it.
        Assert.Equal("RegistrationValidationPassword", RegistrationRules.FirstBrokenRule(request, "", hasToSetCap: true));
    }

    [Fact]
    public void PrivacyStatementMustBeAccepted()
    {
        var request = Filled();
        request.PrivacyAccepted = false;

        Assert.Equal("RegistrationValidationPrivacy", RegistrationRules.FirstBrokenRule(request, "S3cret!", hasToSetCap: true));

        request.PrivacyAccepted = null;
        // Null counts as not accepted, just like false.
        Assert.Equal("RegistrationValidationPrivacy", RegistrationRules.FirstBrokenRule(request, "S3cret!", hasToSetCap: true));
    }
}
