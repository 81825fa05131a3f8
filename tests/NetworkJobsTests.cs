using Xunit;

namespace prilalin.lorremex.Tests;

/// <summary>The networks list, a network's page, its creation, details, energy
/// cost, members, RFID cards, charging programming, leaving and deleting it, run on the phone
/// stand-in against the backend stand-in (network "Home" with the wallbox "Garage").</summary>
public class NetworkJobsTests
{
    /// <summary>
    /// These are the steps shared by tests that begin inside the network page of "Home", spread in
    /// front of each test's own steps.
    /// </summary>
    private static readonly string[] OpenHome = ["tab Networks", "tap Home"];

    private static string Run(params string[] steps)
    {
        // Disposing the script deletes its data folder, so every call starts from an empty phone
        // store.
        using var phone = new PhoneScript();
        return phone.Run(PhoneScript.FirstLogin.Concat(steps).ToArray());
    }

    /// <summary>What the screen showed after the first run of the command (After takes the last).</summary>
    private static string First(string output, string command)
    {
        // This searches for the echoed command line by ordinal comparison, taking the first match
        // where After takes the last. For example, in the member test "tap Add" runs several
        // times, and only its first run shows the empty-email alert.
        var start = output.IndexOf($"> {command}\n", StringComparison.Ordinal);
        Assert.True(start >= 0, $"'{command}' was not run:\n{output}");
        // The search starts one character past the match so it skips this command's own "> ". The
        // slice then includes the echo and ends before the next echoed command, or runs to the end
        // of the output when none follows.
        var end = output.IndexOf("\n> ", start + 1, StringComparison.Ordinal);
        return end < 0 ? output[start..] : output[start..end];
    }

    [Fact]
    public void TheNetworksTabOfflineWithNothingStoredSaysSo()
    {
        // Going offline before the first visit to the tab means nothing about networks has been
        // stored yet.
        var output = Run("offline", "tab Networks");

        Assert.Contains("Some data is not available offline. Go online and try again.", PhoneScript.After(output, "tab Networks"));
    }

    [Fact]
    public void TheNetworksTabListsTheUsersNetworks()
    {
        var output = Run("tab Networks");

        var list = PhoneScript.After(output, "tab Networks");
        Assert.Contains("=== HomePage", list);
        Assert.Contains("[row] Home | Wallboxes: 1", list);
    }

    [Fact]
    public void ANetworkIsCreatedOnceItsMeterPowerIsInRange()
    {
        var output = Run("tab Networks", "tap Create network", "type Network name = Garage2", "type City = Milano",
            "type ZIP code = 20100", "tap Next", "type Meter power = 20", "tap Next", "answer OK",
            "type Meter power = 6", "tap Next", "tap Create");

        // 20 kW is above what a single-phase meter allows: the step stays with its message.
        var refused = PhoneScript.After(output, "answer OK");
        // The refusal is looked for between the echo of the 20 kW entry and the first "answer OK",
        // because After would give only the screen left once the alert was answered.
        Assert.Contains("between 2 kW and 15 kW", output.Split("> type Meter power = 20")[1].Split("> answer OK")[0]);
        Assert.Contains("=== NetworkCreateElectricalPage", refused);
        var list = PhoneScript.After(output, "tap Create");
        Assert.Contains("=== HomePage", list);
        Assert.Contains("[row] Garage2 | Wallboxes: 0", list);
    }

    [Fact]
    public void ANetworkPageShowsEachOfItsTabs()
    {
        var output = Run([.. OpenHome, "tab Recharges", "tab Energy", "tab Settings", "tab Wallboxes"]);

        Assert.Contains("kWh", PhoneScript.After(output, "tab Recharges"));
        Assert.Contains("€/kWh", PhoneScript.After(output, "tab Energy"));
        Assert.Contains("Leave the network", PhoneScript.After(output, "tab Settings"));
        Assert.Contains("[row] Garage", PhoneScript.After(output, "tab Wallboxes"));
    }

    [Fact]
    public void EditedNetworkDetailsAreKept()
    {
        // The two backs and the new "tap Home" reopen the network, so the city checked comes from
        // what was kept and not from the edit form. After then reads the second "tap Details".
        var output = Run([.. OpenHome, "tab Settings", "tap Details", "tap Update network details",
            "type City = Torino", "tap Save", "back", "back", "tap Home", "tab Settings", "tap Details"]);

        Assert.Contains("=== NetworkCreatePage", PhoneScript.After(output, "tap Update network details"));
        var details = PhoneScript.After(output, "tap Details");
        Assert.Contains("=== NetworkDetailsPage", details);
        Assert.Contains("Torino", details);
    }

    [Fact]
    public void TheEnergyCostIsKept()
    {
        var output = Run([.. OpenHome, "tab Energy", "tap Update", "type Energy cost = 0.31", "tap Save",
            "back", "tap Home", "tab Energy"]);

        // The cost is edited in a popup, which the screen prints as "popup EditNetworkCostPopup"
        // instead of a page header.
        Assert.Contains("popup EditNetworkCostPopup", PhoneScript.After(output, "tap Update"));
        Assert.Contains("0.31 €/kWh", PhoneScript.After(output, "tab Energy"));
    }

    [Fact]
    public void AMemberIsAddedByEmailGivenAnotherRoleAndRemoved()
    {
        var output = Run([.. OpenHome, "tab Settings", "tap Users and RFID", "tap Add user", "tap Add", "answer OK",
            "type Email = nobody@example.com", "tap Wallboxes to associate", "tap Garage", "tap Add", "tap Add", "answer OK",
            "type Email = friend@example.com", "tap Add",
            "answer OK", "tap friend@example.com", "tab Wallboxes", "tap Garage", "back", "tap friend@example.com",
            "tab Wallboxes", "tab Details", "tap ico_edit", "answer Administrator", "back",
            "tap Second User", "tap Remove user from network", "answer Yes"]);

        Assert.Contains(">>> alert: Error | Enter an email address.", First(output, "tap Add"));
        Assert.Contains("No user is registered with the email nobody@example.com.", output);
        Assert.Contains("[row] BASE MEMBER | Second User | friend@example.com", PhoneScript.After(output, "answer OK"));
        Assert.Contains("[row] Garage | [checkbox] unchecked", PhoneScript.After(output, "tab Wallboxes"));
        // The last "back" follows "answer Administrator", so this list shows the role after the
        // change.
        Assert.Contains("[row] ADMINISTRATOR | Second User | friend@example.com", PhoneScript.After(output, "back"));
        var members = PhoneScript.After(output, "answer Yes");
        Assert.Contains("=== NetworkMemberPage", members);
        Assert.DoesNotContain("friend@example.com", members);
    }

    [Fact]
    public void AnRfidCardIsAddedRenamedAndDeleted()
    {
        var output = Run([.. OpenHome, "tab Settings", "tap Users and RFID", "tab RFID cards", "tap Add RFID",
            "type Card name = Red card", "type Serial number = 0A0B0C0D", "tap Associated user",
            "pick Associated user = user@example.com", "tap Add", "tap Red card", "tap ico_edit",
            "type Name = Garage card", "tap Save", "back", "tap Garage card", "tap Delete RFID card", "answer Yes"]);

        Assert.Contains("[row] Red card | 0A0B0C0D", PhoneScript.After(output, "tap Add"));
        Assert.Contains("Associated user\nuser@example.com", PhoneScript.After(output, "tap Red card"));
        Assert.Contains("[row] Garage card | 0A0B0C0D", PhoneScript.After(output, "back"));
        var cards = PhoneScript.After(output, "answer Yes");
        Assert.Contains("[row] Blue card", cards);
        Assert.DoesNotContain("0A0B0C0D", cards);
    }

    [Fact]
    public void AChargingScheduleIsSavedAndAnOverlappingRangeIsRefused()
    {
        // 09:00–11:00 overlaps the saved 08:00–10:00 and is refused. After "tap Cancel", a range
        // ending at 07:00 is added and the 08:00 slot is trashed, so only the 0:00–7:00 range is
        // saved.
        var output = Run([.. OpenHome, "tab Settings", "tap Charging programming", "tap Manual", "tap Add",
            "type Start = 08:00", "type End = 10:00", "tap Add", "tap Add", "type Start = 09:00", "type End = 11:00",
            "tap Add", "answer OK", "tap Cancel", "tap Add", "type End = 07:00", "tap Add", "tap ico_trash @ 08:00 - 10:00",
            "tap Save", "tap Save", "back", "tap Home", "tab Settings", "tap Charging programming"]);

        // Only the text before the first "answer OK" is searched, which is where the overlap alert
        // appears.
        Assert.Contains(">>> alert: Warning | The time slots overlap.", output.Split("> answer OK")[0]);
        var programming = PhoneScript.After(output, "tap Charging programming");
        // The text after the first "Manual" on the reopened page must contain the selected radio
        // mark.
        Assert.Contains("[radio] (•)", programming.Split("Manual")[1]);
        // The newline right after 7:00 checks that the Monday row holds that one range and nothing
        // after it.
        Assert.Contains("[row] Monday | 0:00-7:00\n", programming);
    }

    /// <summary>The network "Workshop" holds one three-phase wallbox, "Bay", here in Bluetooth range.</summary>
    [Fact]
    public void TheSinglePhaseThreePhaseSwitchOfANetworkOfOneThreePhaseWallboxIsEnabled()
    {
        // The serial selects which simulated wallbox the host puts in range, here the one the
        // "Workshop" network holds.
        using var phone = new PhoneScript { Serial = "23DM040001" };
        var output = phone.Run([.. PhoneScript.FirstLogin, "tab Networks", "tap Workshop", "tab Settings", "tap Minimum charging power",
            "tap Enable", "tap Save", "answer OK", "wait alert: Info", "answer OK", "tap Minimum charging power"]);

        Assert.Contains("The configuration was saved.", PhoneScript.After(output, "wait alert: Info"));
        Assert.Contains("Enable\n[radio] (•)", PhoneScript.After(output, "tap Minimum charging power"));
    }

    /// <summary>"Bay" runs on dynamic power: a three-phase wallbox whose firmware manages PM02T100 offers a
    /// meter up to 100 kW.</summary>
    [Fact]
    public void TheDynamicPowerMeterOfAThreePhaseWallboxIsSetUpTo100Kilowatts()
    {
        using var phone = new PhoneScript { Serial = "23DM040001" };
        var output = phone.Run([.. PhoneScript.FirstLogin, "tab Networks", "tap Workshop", "tab Settings", "tap Power manager",
            "tap Meter up to 100 kW", "tap Save", "answer OK", "tap Power manager"]);

        Assert.Contains("The configuration was saved.", PhoneScript.After(output, "tap Save"));
        Assert.Contains("Meter up to 100 kW\n[radio] (•)", PhoneScript.After(output, "tap Power manager"));
    }

    [Fact]
    public void TheOnlyAdministratorMayNotLeaveButAnotherMemberMay()
    {
        // The first "Leave the network" is refused because the user is the only administrator.
        // After a second administrator is added, the same steps succeed.
        var output = Run([.. OpenHome, "tab Settings", "tap Leave the network", "answer Yes", "answer OK",
            "tap Users and RFID", "tap Add user", "type Email = friend@example.com", "tap Type", "pick Type = Administrator",
            "tap Add", "answer OK", "back", "tap Leave the network", "answer Yes"]);

        // First reads the refusal of the first "answer Yes", while After below reads the last one,
        // after the user has left.
        Assert.Contains("You cannot remove yourself from the network.", First(output, "answer Yes"));
        var list = PhoneScript.After(output, "answer Yes");
        Assert.Contains("=== HomePage", list);
        Assert.DoesNotContain("[row] Home", list);
    }

    [Fact]
    public void ADeletedNetworkLeavesTheList()
    {
        var output = Run([.. OpenHome, "tab Settings", "tap Delete network", "answer Yes"]);

        // The confirmation names the network, checked before it is answered.
        Assert.Contains("Do you really want to delete the network Home?", PhoneScript.After(output, "tap Delete network"));
        var list = PhoneScript.After(output, "answer Yes");
        Assert.Contains("=== HomePage", list);
        Assert.DoesNotContain("[row] Home", list);
    }
}
