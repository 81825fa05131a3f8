using System.Text.RegularExpressions;
using Xunit;

namespace prilalin.lorremex.Tests;

/// <summary>The user tab (profile, language, vehicle and charge plan, my
/// recharges with filter, export and chart, delete my data), run on the phone stand-in against the
/// backend stand-in and its seed user.</summary>
public class UserJobsTests
{
    private static string[] AfterLogin(params string[] commands) => PhoneScript.FirstLogin.Concat(commands).ToArray();

    private static int Rows(string screen) => screen.Split('\n').Count(l => l.StartsWith("[row] "));

    [Fact]
    public void TheUserTabShowsTheSeedUsersProfile()
    {
        using var phone = new PhoneScript();

        var output = phone.Run(AfterLogin("tab User", "tab User details"));

        var profile = PhoneScript.After(output, "tab User details");
        Assert.Contains("Demo User", profile);
        Assert.Contains("user@example.com", profile);
        Assert.Contains("Via Roma 1", profile);
        Assert.Contains("Milano", profile);
    }

    /// <summary>Back from the edit the tab reads the user from the backend again, and so does the
    /// edit page when it is opened a second time.</summary>
    [Fact]
    public void EditingTheProfileSavesItToTheBackend()
    {
        using var phone = new PhoneScript();

        var output = phone.Run(AfterLogin("tab User", "tab User details", "tap Update",
            "type Your name* = ", "tap Save", "answer OK",
            "type Your name* = Ada", "type City = Torino", "tap Save", "answer OK", "tap Update"));

        var empty = output[..output.IndexOf("> type Your name* = Ada", StringComparison.Ordinal)];
        Assert.Contains(">>> alert: Warning | Fill in name, surname, country and ZIP code.", PhoneScript.After(empty, "tap Save"));
        Assert.Contains(">>> alert: Info | Your profile was updated.", PhoneScript.After(output, "tap Save"));
        var tab = PhoneScript.After(output, "answer OK");
        Assert.Contains("Ada User", tab);
        Assert.Contains("Torino", tab);
        Assert.Contains("[entry] Your name*: Ada", PhoneScript.After(output, "tap Update"));
    }

    /// <summary>Only English strings exist, so the tab titles look the same in Italian (they fall back
    /// to English and must not go blank); what shows the switch is the culture of the figures.</summary>
    [Fact]
    public void ChangingTheLanguageSwitchesTheAppsCulture()
    {
        using var phone = new PhoneScript();

        var output = phone.Run(AfterLogin("tab User", "tab User details", "tap Update",
            "tap English (United States)", "answer Italian (Italy)", "tap Save", "answer OK", "tab My recharges"));

        Assert.Contains("Italiano (Italia)", PhoneScript.After(output, "answer OK"));
        var recharges = PhoneScript.After(output, "tab My recharges");
        Assert.Contains("4,38 €", recharges);
        Assert.Contains("tabs: Favorites | Networks | [User] | Support", recharges);
    }

    /// <summary>Signing in again builds a new user tab, which reads the vehicle from the backend.</summary>
    [Fact]
    public void AddingAVehicleAndAChargePlanSavesThem()
    {
        using var phone = new PhoneScript();

        var output = phone.Run(AfterLogin("tab User", "tab Vehicle", "tap Add your vehicle",
            "tap Save", "answer OK", "type Name = Zoe", "tap Save", "answer OK", "type kWh = 52", "tap Save",
            "tap Update", "type Monday = 07:30", "pick Monday = 80", "tap Save",
            "tap ico_logout", "tap Log in", "tab User", "tab Vehicle"));

        var noName = output[..output.IndexOf("> type Name = Zoe", StringComparison.Ordinal)];
        Assert.Contains(">>> alert: Warning | Enter the vehicle name.", PhoneScript.After(noName, "tap Save"));
        var noKwh = output[..output.IndexOf("> type kWh = 52", StringComparison.Ordinal)];
        Assert.Contains(">>> alert: Warning | Enter the battery capacity.", PhoneScript.After(noKwh, "tap Save"));
        var vehicle = PhoneScript.After(output, "tab Vehicle");
        Assert.Contains("Zoe", vehicle);
        Assert.Contains("52 kWh", vehicle);
        Assert.Contains("[row] Monday | 07:30 | 80 %", vehicle);
    }

    /// <summary>The seed sessions started about 1, 3, 6, 10 and 18 days ago; a filter from 14 days ago
    /// leaves out the oldest (20.4 kWh).</summary>
    [Fact]
    public void MyRechargesListTheSeedSessionsAndFilterByDate()
    {
        using var phone = new PhoneScript();
        var tomorrow = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
        var twoWeeksAgo = DateTime.Today.AddDays(-14).ToString("yyyy-MM-dd");

        var output = phone.Run(AfterLogin("tab User", "tap Filter",
            $"type Creation date = {tomorrow}", "tap Filter", "answer OK",
            $"type Creation date = {twoWeeksAgo}", "tap Filter"));

        var all = PhoneScript.After(output, "tab User");
        Assert.Equal(5, Rows(all));
        Assert.Contains("20.4 kWh", all);
        var reversed = output[..output.IndexOf("> answer OK", StringComparison.Ordinal)];
        Assert.Contains(">>> alert: Warning | The start date must be before the end date.", PhoneScript.After(reversed, "tap Filter"));
        var filtered = PhoneScript.After(output, "tap Filter");
        Assert.Equal(4, Rows(filtered));
        Assert.DoesNotContain("20.4 kWh", filtered);
    }

    [Fact]
    public void MyRechargesExportACsvWithTheSessions()
    {
        using var phone = new PhoneScript();

        var output = phone.Run(AfterLogin("tab User", "tap Export", "tap Download"));

        var shared = Regex.Match(PhoneScript.After(output, "tap Download"), @"\(shares file (.+\.csv)\)");
        Assert.True(shared.Success, output);
        var lines = File.ReadAllLines(shared.Groups[1].Value);
        Assert.Equal(6, lines.Length);
        Assert.All(lines.Skip(1), l => Assert.Contains(",Garage,23DB070001,", l));
        Assert.Contains(lines, l => l.EndsWith(",17.5"));
        Assert.Contains(lines, l => l.EndsWith(",20.4"));
    }

    [Fact]
    public void ASessionOpensItsChart()
    {
        using var phone = new PhoneScript();

        var output = phone.Run(AfterLogin("tab User", "tap 17.5 kWh"));

        var chart = PhoneScript.After(output, "tap 17.5 kWh");
        Assert.Contains("=== TelemetryChartPage", chart);
        Assert.Contains("Garage (23DB070001)", chart);
        Assert.Contains("Energy delivered\n17.5 kWh", chart);
    }

    /// <summary>The backend refuses a second account under an email it holds, so signing up again as
    /// the seed user works only once the account is gone there.</summary>
    [Fact]
    public void DeletingMyDataRemovesTheUserAndReturnsToTheLogin()
    {
        using var phone = new PhoneScript();

        var output = phone.Run(AfterLogin("tab User", "tab User details", "tap Delete my data", "answer Yes",
            "tap Sign up", "type Your email = user@example.com", "type Your name = Demo", "type Your surname = User",
            "type Password = S3cret!", "type Confirm password = S3cret!", "tap Country", "tap Italy", "tap OK",
            "type ZIP code = 20121", "toggle I have read", "tap Sign up"));

        Assert.Contains(">>> alert: Warning | Your account and all your data will be deleted. Continue?", PhoneScript.After(output, "tap Delete my data"));
        Assert.Contains("=== LoginPage", PhoneScript.After(output, "answer Yes"));
        Assert.Contains(">>> alert: Info | Your account has been created.", PhoneScript.After(output, "tap Sign up"));
    }
}
