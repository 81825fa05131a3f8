using Xunit;

namespace prilalin.lorremex.Tests;

/// <summary>Adding a wallbox to a network with the pairing wizard, run on the phone
/// stand-in with a simulated wallbox that is in no network yet (24DB070002, whose PUK is the CRC32
/// of its serial) and the backend stand-in.</summary>
public class PairingJobsTests
{
    private const string Serial = "24DB070002";
    private const string Puk = "1454906003";
    private const string Code = $"SN={Serial};PUK={Puk}";

    /// <summary>From the Home network to the camera page of the wizard.</summary>
    private static readonly string[] AddToHome = ["tab Networks", "tap Home", "tap Add wallbox", "tap Next"];

    /// <summary>Auto update (default on), the Bluetooth notice, the connection, and the layout page.</summary>
    private static readonly string[] ToLayout = ["tap Next", "tap Next", "answer OK"];

    [Fact]
    public void TypedSerialAndPukAddTheWallboxToTheNetwork()
    {
        using var phone = new PhoneScript { Serial = Serial };

        var output = phone.Run(PhoneScript.FirstLogin.Concat(AddToHome).Concat([
            "tap Enter manually", $"type Serial number = {Serial}", $"type PUK = {Puk}", "type Name = Carport"])
            .Concat(ToLayout).Concat([
            "tap Next", "type xx A = 16", "tap Next",
            "toggle Enable Wi-Fi", "tap ico_refresh", "tap HomeWiFi", "tap Next", "type Password = secret123", "tap Next",
            "tap Blocked charging (authorization needed)", "tap End", "answer OK", "tab Favorites"]).ToArray());

        Assert.Contains("This network already has a layout.", output);
        Assert.Contains(">>> alert: Info | The wallbox has been added to the network.", PhoneScript.After(output, "tap End"));
        Assert.Contains("[row] Carport | Standalone", PhoneScript.After(output, "answer OK"));
        Assert.Contains("[row] Carport", PhoneScript.After(output, "tab Favorites"));
    }

    [Fact]
    public void WrongPukShowsItsMessageAndStopsTheWizard()
    {
        using var phone = new PhoneScript { Serial = Serial };

        var output = phone.Run(PhoneScript.FirstLogin.Concat(AddToHome).Concat([
            "tap Enter manually", $"type Serial number = {Serial}", "type PUK = 1234567890", "tap Next", "answer OK"]).ToArray());

        Assert.Contains(">>> alert: Warning | The PUK is not correct.", PhoneScript.After(output, "tap Next"));
        Assert.Contains("=== HomePage", PhoneScript.After(output, "answer OK"));
        Assert.DoesNotContain("=== AutoUpdateConfigurationPage", output);
    }

    /// <summary>The scanned code fills serial and PUK; the name defaults to the serial. Adding the
    /// wallbox again after removing it reads back over Bluetooth what the wizard wrote to it.</summary>
    [Fact]
    public void ScannedCodeAddsTheWallboxWhichKeepsItsConfiguration()
    {
        using var phone = new PhoneScript { Serial = Serial };
        string[] addByCode = [.. AddToHome, $"scan {Code}", .. ToLayout, "tap Next"];

        var output = phone.Run(PhoneScript.FirstLogin.Concat(addByCode).Concat([
            "type xx A = 20", "tap Next",
            "toggle Enable Wi-Fi", "tap Enter manually", "type Network name (SSID) = Cottage", "type Password = pass1234", "tap Next",
            "tap End", "answer OK",
            $"tap {Serial}", "tab Configuration", "tap Remove wallbox", "answer Yes"])
            .Concat(addByCode).Concat(["screen", "type xx A = 20", "tap Next"]).ToArray());

        Assert.Contains($"[entry] Serial number: {Serial}", PhoneScript.After(output, $"scan {Code}"));
        Assert.Contains($"[row] {Serial} | Standalone", output);
        Assert.Contains("[entry] xx A: 20", PhoneScript.After(output, "screen"));
        Assert.Contains("Enable Wi-Fi\n[switch] on", PhoneScript.After(output, "tap Next").ReplaceLineEndings("\n"));
    }

    /// <summary>An Urban wallbox (two sockets, 25US010077) chooses its internet connection in the wizard;
    /// back on its page from a configuration step, it shows the power of the current typed, and its
    /// diagnostics find the wired connection up.</summary>
    [Fact]
    public void AnUrbanWallboxShowsThePowerChosenAndPassesItsDiagnostics()
    {
        using var phone = new PhoneScript { Serial = "25US010077" };

        var output = phone.Run(PhoneScript.FirstLogin.Concat(AddToHome).Concat([
            "scan SN=25US010077;PUK=2148548599", .. ToLayout, "tap Next", "type xx A = 40", "tap Next",
            "tap Next", "wait Next", "tap Next", "tap End", "answer OK",
            "tap 25US010077", "tab Configuration", "tap Lock / unlock", "back", "tap Internet", "tap Diagnostics", "wait OK 192.168"]).ToArray());

        Assert.Contains("Maximum charger power\n9.2 kW", PhoneScript.After(output, "back").ReplaceLineEndings("\n"));
        Assert.Contains("Ethernet\nOK 192.168.1.", PhoneScript.After(output, "wait OK 192.168").ReplaceLineEndings("\n"));
    }

    /// <summary>Creates the network "Cabin" on a single- or three-phase grid and opens it.</summary>
    private static string[] CreateCabin(bool threePhase) => [
        "tab Networks", "tap Create network", "type Network name = Cabin", "type Street = Via Monte 3", "type City = Aosta",
        "type ZIP code = 11100", "tap Next", .. threePhase ? new[] { "tap Three-phase", "type xxx kW = 11" } : ["type xxx kW = 6"],
        "tap Next", "tap Create", "tap Cabin"];

    /// <summary>A three-phase wallbox (26DM040123) is read as such while it is paired: on a three-phase
    /// grid its wiring page asks for the line of each of its phases.</summary>
    [Fact]
    public void AThreePhaseWallboxIsWiredOnEachLineOfAThreePhaseGrid()
    {
        using var phone = new PhoneScript { Serial = "26DM040123" };

        var output = phone.Run(PhoneScript.FirstLogin.Concat(CreateCabin(true)).Concat([
            "tap Add wallbox", "tap Next", "scan SN=26DM040123;PUK=2371158031", .. ToLayout, "tap External master", "tap Next"]).ToArray());

        Assert.Contains("L2\n[picker] : L2\nL3\n[picker] : L3", PhoneScript.After(output, "tap Next").ReplaceLineEndings("\n"));
    }

    /// <summary>A new network (single- or three-phase) offers every layout; each goes through its
    /// own pages and the wallbox joins the network in the operating mode of the layout.</summary>
    [Theory]
    [InlineData(false, "One wallbox, dynamic power", new[] { "tap Next" }, "NetworkPowerManagementPage", "Dynamic power management")]
    [InlineData(false, "Master and slave", new[] { "answer OK", "tap Next" }, "MasterSlaveConfigPowerPage", "Master")]
    [InlineData(false, "External master", new string[0], "WiFiPage", "Slave")]
    [InlineData(true, "One or more wallboxes, fixed power", new[] { "type xx A = 16", "tap Next" }, "InstallationPage", "Standalone")]
    [InlineData(true, "One wallbox, dynamic power", new[] { "tap Next" }, "NetworkPowerManagementPage", "Dynamic power management")]
    [InlineData(true, "Master and slave", new[] { "answer OK", "tap Next", "tap Next", "tap Next" }, "SetupThreePhaseMasterSlavePage", "Master")]
    [InlineData(true, "External master", new[] { "tap Next" }, "MasterSlaveWiringPage", "Slave")]
    public void EachLayoutOfANewNetworkAddsTheWallbox(bool threePhase, string layout, string[] layoutPages, string shownPage, string mode)
    {
        using var phone = new PhoneScript { Serial = Serial };

        var output = phone.Run(PhoneScript.FirstLogin.Concat(CreateCabin(threePhase)).Concat([
            "tap Add wallbox", "tap Next", $"scan {Code}", .. ToLayout,
            $"tap {layout}", "tap Next", .. layoutPages, "tap Next", "tap End", "answer OK"]).ToArray());

        Assert.DoesNotContain("This network already has a layout.", output);
        Assert.Contains($"=== {shownPage}", output);
        Assert.Contains($"[row] {Serial} | {mode}", PhoneScript.After(output, "answer OK"));
    }
}
