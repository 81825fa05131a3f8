/*
 * Unit tests of the UserRules checks and of two services. The UserRules checks cover profile
 * completeness, installer VAT, vehicle name and battery, and per-day charge plan. The two services
 * are ConnectionService, with its server-offline mark, and AppConfigurationService, with its
 * minimum version check. The rule methods are static and return a bool or a broken-rule key, with
 * null meaning no rule is broken. The services get small private implementations: a settable
 * IConnectivity, an ISendMessages that only records what is sent, and an app configuration
 * resource returning a fixed version.
 */
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Features.User;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.AutoMapper;
using prilalin.lorremex.services.Resources;
using prilalin.lorremex.services.Services;
using Xunit;
using IConnectivity = prilalin.lorremex.common.Interfaces.IConnectivity;
using NetworkAccess = prilalin.lorremex.common.Interfaces.NetworkAccess;

namespace prilalin.lorremex.Tests;

/// <summary>
/// The rules of the user tab (profile, vehicle, charge plan, recharge filter) and the two service
/// rules the favourites and offline jobs rest on: the server-offline mark and the app version check.
/// </summary>
public class UserRulesTests
{
    /// <summary>
    /// Defaults give a complete profile; each argument overrides one field so a test can empty just
    /// that one.
    /// </summary>
    private static UserDto Profile(string name = "Ada", string surname = "Rossi", string email = "ada.rossi@example.com",
        string cap = "20100", string vat = null) => new()
    {
        Email = email,
        UserAttribute = new UserAttributeDto { Name = name, Surname = surname, Cap = cap, Country = "Italy", Language = "it", VatNumber = vat }
    };

    private static readonly CountryDto Italy = new() { Name = "Italy", TranslatedName = "Italia", IsEuropean = true };
    private static readonly LanguageDto Italian = new("Italiano", "it");

    [Fact]
    public void CompleteProfileIsFilled()
    {
        Assert.True(UserRules.ProfileFieldsAreFilled(Profile(), hasToSetCap: true, Italy, Italian));
    }

    /// <summary>
    /// Null and empty are both rejected, so the check is not a plain null test.
    /// </summary>
    [Theory]
    [InlineData("", "Rossi", "ada.rossi@example.com")]
    [InlineData("Ada", "", "ada.rossi@example.com")]
    [InlineData("Ada", "Rossi", "")]
    [InlineData(null, "Rossi", "ada.rossi@example.com")]
    public void EachRequiredFieldIsChecked(string name, string surname, string email)
    {
        Assert.False(UserRules.ProfileFieldsAreFilled(Profile(name, surname, email), hasToSetCap: false, Italy, Italian));
    }

    [Fact]
    public void CountryAndLanguageMustBeChosen()
    {
        // A missing country or a missing language alone fails an otherwise complete profile.
        Assert.False(UserRules.ProfileFieldsAreFilled(Profile(), hasToSetCap: false, null, Italian));
        Assert.False(UserRules.ProfileFieldsAreFilled(Profile(), hasToSetCap: false, Italy, null));
    }

    /// <summary>
    /// An empty ZIP code fails only when hasToSetCap is true.
    /// </summary>
    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void ZipCodeIsRequiredOnlyWhereTheCountryAsksForIt(bool hasToSetCap, bool expected)
    {
        Assert.Equal(expected, UserRules.ProfileFieldsAreFilled(Profile(cap: ""), hasToSetCap, Italy, Italian));
    }

    /// <summary>
    /// The profile edit used to accept an installer without a VAT number however empty the other
    /// fields were; being an installer lets no empty field through.
    /// </summary>
    [Fact]
    public void AnInstallerWithoutVatNumberDoesNotPassWithEmptyFields()
    {
        var empty = Profile(name: "", surname: "", email: "", cap: "", vat: "");

        // With every field empty and no country or language, both checks refuse on their own.
        Assert.False(UserRules.ProfileFieldsAreFilled(empty, hasToSetCap: true, null, null));
        Assert.False(UserRules.InstallerHasVatNumber(isInstaller: true, empty.UserAttribute.VatNumber));
    }

    /// <summary>
    /// A null VAT number passes for a non-installer; for an installer null and empty both fail.
    /// </summary>
    [Theory]
    [InlineData(true, null, false)]
    [InlineData(true, "", false)]
    [InlineData(true, "IT01234567890", true)]
    [InlineData(false, null, true)]
    public void OnlyAnInstallerNeedsAVatNumber(bool isInstaller, string vatNumber, bool expected)
    {
        Assert.Equal(expected, UserRules.InstallerHasVatNumber(isInstaller, vatNumber));
    }

    /// <summary>
    /// A whitespace-only name counts as missing.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("")]
    [InlineData("   ")]
    public void AVehicleNeedsAName(string name)
    {
        Assert.Equal("VehicleNameRequired", UserRules.VehicleBrokenRule(name, 50));
    }

    /// <summary>
    /// The limit is inclusive at 1: 0 and -1 break the rule, 1 passes.
    /// </summary>
    [Theory]
    [InlineData(-1, "VehicleKWhRequired")]
    [InlineData(0, "VehicleKWhRequired")]
    [InlineData(1, null)]
    [InlineData(100, null)]
    public void AVehicleNeedsABatteryOfAtLeastOneKwh(long kwh, string expected)
    {
        Assert.Equal(expected, UserRules.VehicleBrokenRule("Car", kwh));
    }

    /// <summary>
    /// A day with neither time nor percentage is valid; only half-filled days are refused.
    /// </summary>
    [Theory]
    [InlineData(null, null, null)]
    [InlineData("07:30", 80L, null)]
    [InlineData("07:30", null, "VehicleChargeSettingIncomplete")]
    [InlineData(null, 80L, "VehicleChargeSettingIncomplete")]
    public void ADayOfTheChargePlanHasATimeAndAPercentageOrNeither(string time, long? percentage, string expected)
    {
        Assert.Equal(expected, UserRules.ChargeSettingBrokenRule(time is null ? null : TimeSpan.Parse(time), percentage));
    }

    /// <summary>
    /// Percentages outside 1–100 reuse the same VehicleChargeSettingIncomplete key as a half-filled
    /// day.
    /// </summary>
    [Theory]
    [InlineData(0L, "VehicleChargeSettingIncomplete")]
    [InlineData(1L, null)]
    [InlineData(100L, null)]
    [InlineData(101L, "VehicleChargeSettingIncomplete")]
    public void TheTargetPercentageIsBetweenOneAndAHundred(long percentage, string expected)
    {
        Assert.Equal(expected, UserRules.ChargeSettingBrokenRule(TimeSpan.FromHours(7), percentage));
    }

    [Fact]
    public void TheServerOfflineMarkLastsUntilTheDeviceLosesTheInternet()
    {
        var connectivity = new Connectivity { NetworkAccess = NetworkAccess.Internet };
        var messages = new Messages();
        var connection = new ConnectionService(messages, connectivity);

        connection.DisconnectFromServer();
        // Marking twice must send ServerErrorNoConnection only once, as Assert.Single checks.
        connection.DisconnectFromServer();
        Assert.True(connection.IsDisconnected());
        Assert.Single(messages.Sent.OfType<NetworkMessage>(), m => m.Message == NetworkMessages.ServerErrorNoConnection);

        connectivity.NetworkAccess = NetworkAccess.None;
        // While the device has no Internet, it counts as disconnected whatever the mark says.
        Assert.True(connection.IsDisconnected());

        // The Internet is back and App found the server answering: nothing marks it offline again.
        connectivity.NetworkAccess = NetworkAccess.Internet;
        Assert.False(connection.IsDisconnected());
    }

    /// <summary>
    /// Local and ConstrainedInternet count as disconnected; only NetworkAccess.Internet counts as
    /// connected.
    /// </summary>
    [Theory]
    [InlineData(NetworkAccess.None)]
    [InlineData(NetworkAccess.Local)]
    [InlineData(NetworkAccess.ConstrainedInternet)]
    public void OnlyFullInternetCountsAsConnected(NetworkAccess access)
    {
        var connection = new ConnectionService(new Messages(), new Connectivity { NetworkAccess = access });

        Assert.True(connection.IsDisconnected());
    }

    /// <summary>
    /// Versions compare part by part as numbers: 1.9.5 is older than 1.10.0 because 9 &lt; 10, and
    /// equal versions are not old.
    /// </summary>
    [Theory]
    [InlineData("1.2.3", "1.2.3", false)]
    [InlineData("1.2.2", "1.2.3", true)]
    [InlineData("1.2.4", "1.2.3", false)]
    [InlineData("1.1.9", "1.2.0", true)]
    [InlineData("1.9.5", "1.10.0", true)]
    [InlineData("2.0.0", "1.10.10", false)]
    [InlineData("0.9.9", "1.0.0", true)]
    public async Task TheAppIsTooOldBelowTheBackendsMinimumVersion(string appVersion, string minimumVersion, bool expected)
    {
        var online = new ConnectionService(new Messages(), new Connectivity { NetworkAccess = NetworkAccess.Internet });
        // The backend's minimum version reaches the service through the contract's AppVersion
        // field; the remaining dependencies are null.
        var service = new AppConfigurationService(null, AutoMapperConfig.BuildMapper(), online, null,
            new AppConfigurationApi(minimumVersion), null);

        Assert.Equal(expected, await service.AppVersionIsOld(appVersion));
    }

    private sealed class Connectivity : IConnectivity
    {
        public NetworkAccess NetworkAccess { get; set; }
    }

    /// <summary>
    /// SendMessage only records messages; Subscribe and Unsubscribe do nothing, since these tests
    /// only read what was sent.
    /// </summary>
    private sealed class Messages : ISendMessages
    {
        public List<GenericMessage> Sent { get; } = new();

        public void SendMessage<TMESSAGE>(object sender, TMESSAGE message) where TMESSAGE : GenericMessage => Sent.Add(message);

        public void Subscribe<TMESSAGE>(object subscriber, Action<TMESSAGE> callback) where TMESSAGE : GenericMessage
        {
        }

        public void Unsubscribe<TMESSAGE>(object subscriber) where TMESSAGE : GenericMessage
        {
        }
    }

    private sealed class AppConfigurationApi(string appVersion) : IAppConfigurationApiResource
    {
        public Task<AppConfigurationContract> GetAppConfiguration() =>
            Task.FromResult(new AppConfigurationContract { AppVersion = appVersion });
    }
}
