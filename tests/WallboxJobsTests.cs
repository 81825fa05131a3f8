/*
 * Drives the app end to end through scripted steps. Each test builds an array of step strings,
 * often by spreading the shared navigation arrays, and passes it to Run or RunNear. Those prepend
 * PhoneScript.FirstLogin, run the steps on a PhoneScript that is disposed afterwards, and return
 * the transcript as one string. Assertions look for substrings in the part of the transcript that
 * follows a given step, taken with PhoneScript.After or by splitting on the "> step" echo. A
 * multi-line expectation joined with "\n" pins the order of adjacent screen lines as well as their
 * text.
 */
using Xunit;

namespace prilalin.lorremex.Tests;

/// <summary>A wallbox's page, its dashboard, history and configuration, run
/// on the phone stand-in against the backend stand-in (network "Home" with the wallbox "Garage"; the
/// Swiss network "Chalet", on smart tariff, with "Lakeside"; "Office", where the user is a base member
/// of the faulted "Reception") and the simulated wallbox "Garage", or "Lakeside", in Bluetooth range.</summary>
public class WallboxJobsTests
{
    /// <summary>
    /// Each array is an ordered path from the networks tab. The others are built from these by
    /// collection spread, so a change here moves every test that uses them.
    /// </summary>
    private static readonly string[] OpenGarage = ["tab Networks", "tap Home", "tap Garage"];
    private static readonly string[] OpenConfiguration = [.. OpenGarage, "tab Configuration"];
    private static readonly string[] OpenLakeside = ["tab Networks", "tap Chalet", "tap Lakeside"];

    /// <summary>The OCPP provider of the seed needs newer firmware than the wallbox runs.</summary>
    private static readonly string[] ChooseOcppProvider =
    [
        .. OpenConfiguration, "tap OCPP", "toggle Activate OCPP", "tap End", "answer OK",
        "tap Update @ OCPP provider", "tap OpenField Charging", "tap Save",
        "tap Update @ URL", "tap Save", "type URL = wss://ocpp.example.com/ws", "tap Save",
        "tap Update @ OCPP ID", "type OCPP ID = GARAGE-01", "tap Save", "tap End",
    ];

    /// <summary>
    /// A null serial keeps "Garage" as the wallbox in range.
    /// </summary>
    private static string Run(params string[] steps) => RunNear(null, steps);

    /// <summary>With the wallbox of that serial in Bluetooth range instead of "Garage" (null).</summary>
    private static string RunNear(string serial, params string[] steps)
    {
        using var phone = new PhoneScript { Serial = serial };
        // The login steps always come first, so every script starts signed in.
        return phone.Run(PhoneScript.FirstLogin.Concat(steps).ToArray());
    }

    [Fact]
    public void AFavouriteWallboxOpensOnItsDashboardWithTheStateReadOverBluetooth()
    {
        // The empty favourite icon marks Garage as a favourite, which lets the Favorites tab list
        // it.
        var output = Run([.. OpenGarage, "tap ico_favorite_empty", "tab Favorites", "tap Garage"]);

        var dashboard = PhoneScript.After(output, "tap Garage");
        Assert.Contains("=== WallboxPage", dashboard);
        Assert.Contains("tabs: [Favorites]", dashboard);
        Assert.Contains("Vehicle connected, waiting for authorization", dashboard);
        // The maximum charging power is offered only once the wallbox answers over Bluetooth.
        Assert.Contains("[button] Maximum charging power", dashboard);
        // Retry does show in the Bluetooth-off test below, so it must not appear here.
        Assert.DoesNotContain("[button] Retry", dashboard);
    }

    /// <summary>Start and pause go to the wallbox over Bluetooth; with Bluetooth off, resume and
    /// pause go through the backend, which learnt of the session from the wallbox.</summary>
    [Fact]
    public void AChargeIsStartedPausedAndResumedOverBluetoothThenOverTheBackend()
    {
        // "answer OK" dismisses the alert raised when Bluetooth goes off. The closing "screen"
        // step gives After a section that holds the final page.
        var output = Run([.. OpenGarage, "tap Start charging", "tap Pause", "bluetooth off", "answer OK", "tap Resume", "screen"]);

        var started = PhoneScript.After(output, "tap Start charging");
        // The three lines must appear in this order: state, then the firmware button, then Pause.
        Assert.Contains("Charging\n[button] Firmware upgrade\n[button] Pause", started);
        Assert.Contains("Vehicle connected, authorized", PhoneScript.After(output, "tap Pause"));
        var resumed = PhoneScript.After(output, "screen");
        // Retry shows that Bluetooth is off, yet the page still reports charging, so the resume
        // went through the backend.
        Assert.Contains("[button] Retry", resumed);
        Assert.Contains("Charging\n[button] Firmware upgrade\n[button] Pause", resumed);
        Assert.Contains("Meter power\n7.4 kW", resumed);
    }

    /// <summary>Scheduled charging needs the network's charging programming first.</summary>
    [Fact]
    public void TheChargingModeIsSwitchedToScheduled()
    {
        // The network's manual programming gets an 08:00–10:00 slot before the wallbox's Scheduled
        // option is tapped.
        var output = Run("tab Networks", "tap Home", "tab Settings", "tap Charging programming", "tap Manual", "tap Add",
            "type Start = 08:00", "type End = 10:00", "tap Add", "tap Save", "tap Save", "tab Wallboxes", "tap Garage",
            "tap Scheduled", "back", "tap Garage");

        // Split(...)[1] is the text between the first and second "tap Garage", the page as first
        // opened, before the mode was switched.
        Assert.Contains("[selected] Standard", output.Split("> tap Garage")[1]);
        var reopened = PhoneScript.After(output, "tap Garage");
        Assert.Contains("[selected] Scheduled", reopened);
        Assert.DoesNotContain("[selected] Standard", reopened);
    }

    /// <summary>The network's smart tariff is switched on outside the app; the user gives the
    /// battery level the session starts from.</summary>
    [Fact]
    public void ASmartTariffSessionStartsFromTheBatteryLevelGiven()
    {
        // Serial "23DB070003" puts Lakeside in range instead of Garage, so its dashboard can read
        // the wallbox.
        var output = RunNear("23DB070003", [.. OpenLakeside, "tap Update", "pick = 40%", "tap Save"]);

        // Before any level is given, the desired state of charge shows "--".
        Assert.Contains("Desired state of charge\n--\n[button] Update", PhoneScript.After(output, "tap Lakeside"));
        var dashboard = PhoneScript.After(output, "tap Save");
        Assert.Contains("Desired state of charge\n40%\n[button] 40%", dashboard);
        // No alert may follow the save.
        Assert.DoesNotContain(">>> alert", dashboard);
    }

    [Fact]
    public void AFaultedWallboxShowsItsErrorAndWhy()
    {
        var output = Run("tab Networks", "tap Office", "tap Reception", "tap question_icon_filled_damage");

        // The error state is shown next to the help icon that the test taps next.
        Assert.Contains("Error\n[icon] question_icon_filled_damage", PhoneScript.After(output, "tap Reception"));
        // Alerts appear in the transcript as ">>> alert: title | message".
        Assert.Contains(">>> alert: Warning | The wallbox is too hot and has stopped charging.",
            PhoneScript.After(output, "tap question_icon_filled_damage"));
    }

    [Fact]
    public void TheMaximumChargingPowerIsWrittenToTheWallbox()
    {
        // 2.3 kW single phase is the picker value that the rules tests map to 10 A.
        var output = Run([.. OpenGarage, "tap Start charging", "tap Maximum charging power", "pick = 2.3", "tap Save", "back", "tap Garage"]);

        // The meter power is checked after the start and before the limit is picked.
        Assert.Contains("Meter power\n3.7 kW", PhoneScript.After(output, "tap Start charging"));
        Assert.DoesNotContain(">>> alert", PhoneScript.After(output, "tap Save"));
        // The page is reopened with back and tap Garage, so 2.3 kW is read back rather than kept
        // from the picker.
        Assert.Contains("Meter power\n2.3 kW", PhoneScript.After(output, "tap Garage"));
    }

    /// <summary>A page holds 8 sessions; "Reception" has 10.</summary>
    [Fact]
    public void TheRechargeHistoryListsTheSessionsLoadsMoreAndOneOpensOnItsChart()
    {
        // Reception's ten sessions span two pages of eight, so the 3.3 kWh session can only be
        // tapped after Load more.
        var output = Run("tab Networks", "tap Office", "tap Reception", "tab Recharges", "tap Load more", "tap 3.3 kWh");

        var history = PhoneScript.After(output, "tab Recharges");
        // A history row reads price | energy | duration | user.
        Assert.Contains("| 3.58 € | 14.3 kWh | 02:00 | Other user", history);
        Assert.Contains("No authentication", history);
        Assert.Contains("[button] Load more", history);
        // Before Load more, the 3.3 kWh session must be absent.
        Assert.DoesNotContain("3.3 kWh", history);
        var more = PhoneScript.After(output, "tap Load more");
        Assert.Contains("| 0.83 € | 3.3 kWh | 00:30 | No authentication", more);
        // All ten sessions are loaded, so the button goes away.
        Assert.DoesNotContain("[button] Load more", more);
        var chart = PhoneScript.After(output, "tap 3.3 kWh");
        Assert.Contains("=== TelemetryChartPage", chart);
        // The chart names the wallbox together with its serial.
        Assert.Contains("Wallbox\nReception (23DB070004)", chart);
        Assert.Contains("Energy delivered\n3.3 kWh", chart);
        Assert.Contains("Power trend", chart);
    }

    [Fact]
    public void TheWallboxIsRenamedAndTheNetworkListsItsNewName()
    {
        var output = Run([.. OpenConfiguration, "tap Details", "tap Change name", "type Garage = Carport", "tap Save",
            "answer OK", "back", "back"]);

        Assert.Contains("The wallbox name was updated.", PhoneScript.After(output, "tap Save"));
        // Going back reaches the network's list, whose row already shows the new name.
        Assert.Contains("[row] Carport | Standalone", PhoneScript.After(output, "back"));
    }

    [Fact]
    public void ALockedWallboxIsUnlocked()
    {
        var output = Run([.. OpenConfiguration, "tap Lock / unlock", "tap Unlocked charger", "tap Confirm", "tap Lock / unlock"]);

        // The first opening shows the blocked mode selected before the change.
        Assert.Contains("Blocked charging (authorization needed)\n[radio] (•)", output.Split("> tap Lock / unlock")[1]);
        var reopened = PhoneScript.After(output, "tap Lock / unlock");
        // On reopening, the radio moves to Unlocked and Blocked is cleared.
        Assert.Contains("Unlocked charger\n[radio] (•)", reopened);
        Assert.Contains("Blocked charging (authorization needed)\n[radio] ( )", reopened);
    }

    [Fact]
    public void ScheduledAccessNeedsATimeSlotAndKeepsTheOneGiven()
    {
        // The first Confirm, with no slot yet, is refused; "answer OK" closes that message. Both
        // time fields start at 00:00, and the first typed value becomes the start and the second
        // the end.
        var output = Run([.. OpenConfiguration, "tap Lock / unlock", "tap Scheduled access", "tap Confirm", "answer OK",
            "tap Update network details", "toggle Wed", "tap ico_add_blue", "type 00:00 = 12:30", "type 00:00 = 14:00",
            "tap ico_check", "tap Save", "tap Confirm", "back", "tap Garage", "tab Configuration", "tap Lock / unlock"]);

        // The text after the first Confirm holds the refusal.
        Assert.Contains("Add at least one time slot.", output.Split("> tap Confirm")[1]);
        Assert.Contains("Mon\n[checkbox] checked", PhoneScript.After(output, "tap Update network details"));
        // After toggling Wed, Mon and Tue read unchecked and Wed reads checked.
        Assert.Contains("Mon\n[checkbox] unchecked\nTue\n[checkbox] unchecked\nWed\n[checkbox] checked", PhoneScript.After(output, "toggle Wed"));
        var reopened = PhoneScript.After(output, "tap Lock / unlock");
        Assert.Contains("Scheduled access\n[radio] (•)", reopened);
        // Monday and Tuesday keep rows without a slot, while Wednesday shows the saved range.
        Assert.Contains("[row] Monday\n[row] Tuesday\n[row] Wednesday | 12:30-14:00", reopened);
    }

    [Fact]
    public void AnEarlierTimeSlotIsShownFirstAndTheRowDeletedIsTheOneShown()
    {
        // The 14:00–16:00 slot is added before 08:00–10:00, then the row at 14:00 is deleted, so
        // only the earlier slot should survive.
        var output = Run([.. OpenConfiguration, "tap Lock / unlock", "tap Scheduled access", "tap Confirm", "answer OK",
            "tap Update network details", "toggle Wed", "tap ico_add_blue", "type 00:00 = 14:00", "type 00:00 = 16:00",
            "tap ico_check", "tap ico_add_blue", "type 00:00 = 08:00", "type 00:00 = 10:00", "tap ico_check",
            "tap ico_trash @ 14:00", "tap Save", "tap Confirm", "back", "tap Garage", "tab Configuration", "tap Lock / unlock"]);

        // The hour is shown without a leading zero, though it was typed as 08:00.
        Assert.Contains("[row] Wednesday | 8:00-10:00", PhoneScript.After(output, "tap Lock / unlock"));
    }

    [Fact]
    public void TheWallboxJoinsAnotherWiFiNetwork()
    {
        // ico_refresh rescans networks before Office-Guest is picked. Reopening Internet and
        // choosing Enter manually shows the SSID now configured.
        var output = Run([.. OpenConfiguration, "tap Internet", "tap ico_refresh", "tap Office-Guest", "tap Next",
            "type Password = guestpass1", "tap Save", "answer OK", "tap Internet", "tap Enter manually"]);

        Assert.Contains("The configuration was saved.", PhoneScript.After(output, "tap Save"));
        Assert.Contains("Network name (SSID): Office-Guest", PhoneScript.After(output, "tap Enter manually"));
    }

    [Fact]
    public void OcppNeedsEveryFieldAndIsSavedOnceTheProvidersFirmwareIsOnTheWallbox()
    {
        // After the provider is chosen, "answer Yes" accepts the firmware update. The third "tap
        // End" leaves the update page, and Retry repeats the OCPP save once the wallbox is back.
        var output = Run([.. ChooseOcppProvider, "answer Yes", "wait was updated", "tap End", "wait Retry", "tap Retry", "wait alert: Info",
            "answer OK", "back", "tap Garage", "tab Configuration", "tap OCPP"]);

        // ChooseOcppProvider taps End twice. The first, with nothing filled in, gives ends[1]; the
        // second, with every field set, gives ends[2].
        var ends = output.Split("> tap End\n");
        Assert.Contains("Choose a provider and enter the server URL and the OCPP ID.", ends[1]);
        // A blank URL cannot be saved.
        Assert.Contains("! cannot tap Save", output.Split("> tap Update @ URL")[1]);
        Assert.Contains("This OCPP provider needs a firmware update.", ends[2]);
        var reopened = PhoneScript.After(output, "tap OCPP");
        // All four values are read back from a fresh OCPP page.
        Assert.Contains("[switch] on", reopened);
        Assert.Contains("OCPP provider\nOpenField Charging", reopened);
        Assert.Contains("URL\nwss://ocpp.example.com/ws", reopened);
        Assert.Contains("OCPP ID\nGARAGE-01", reopened);
    }

    /// <summary>The wallbox restarts on the new firmware: the OCPP save that follows is either done (OK) or
    /// finds it away (Cancel); either way Details show the version it reported.</summary>
    [Fact]
    public void AFirmwareUpdateRunsToTheEnd()
    {
        // Cancel takes the other branch the summary allows, and Details is opened to read the
        // reported versions.
        var output = Run([.. ChooseOcppProvider, "answer Yes", "wait was updated", "tap End", "wait Retry", "tap Cancel",
            "answer OK", "tap Details"]);

        var update = PhoneScript.After(output, "wait was updated");
        Assert.Contains("=== WallboxUpdatePage", update);
        // The update page names both chip versions on one line.
        Assert.Contains("ESP32 1.3.0 - STM32 1.3.0", update);
        Assert.Contains("The firmware was updated.", update);
        Assert.Contains("ESP32 version\n1.3.0\nSTM32 version\n1.3.0", PhoneScript.After(output, "tap Details"));
    }

    /// <summary>The dry contact is offered on a Swiss network's wallbox whose firmware manages SleepMode.</summary>
    [Fact]
    public void TheDryContactIsSetToReducePower()
    {
        // Lakeside is the wallbox on the Swiss network, so the dry contact option is offered.
        var output = RunNear("23DB070003", [.. OpenLakeside, "tab Configuration", "tap Advanced configurations", "tap Dry contact", "toggle External management",
            "tap Power reduction", "tap Save", "answer OK", "tab Configuration", "tap Advanced configurations", "tap Dry contact"]);

        Assert.Contains("The configuration was saved.", PhoneScript.After(output, "tap Save"));
        var reopened = PhoneScript.After(output, "tap Dry contact");
        // Reopening the dry contact page shows that both the switch and the chosen reduction were
        // kept.
        Assert.Contains("External management\n[switch] on", reopened);
        Assert.Contains("Power reduction\n[radio] (•)", reopened);
    }

    [Fact]
    public void TheServerLinkIsWrittenToTheWallboxAndReadBack()
    {
        // The first link has no scheme and is refused; after "answer OK" it is retyped with https.
        var output = Run([.. OpenConfiguration, "tap Superadmin configurations", "tap ico_edit", "type Server link = tb.example.com",
            "tap Save", "answer OK", "type Server link = https://tb.example.com", "tap Save"]);

        // The text after the first Save holds the refusal.
        Assert.Contains("Enter a valid server link.", output.Split("> tap Save")[1]);
        var page = PhoneScript.After(output, "tap Save");
        Assert.Contains("=== SuperadminConfigurationPage", page);
        // The saved link is shown on the superadmin page.
        Assert.Contains("Server link\nhttps://tb.example.com", page);
    }

    [Fact]
    public void TheWallboxIsRemovedFromTheNetwork()
    {
        var output = Run([.. OpenConfiguration, "tap Remove wallbox", "answer Yes"]);

        var list = PhoneScript.After(output, "answer Yes");
        Assert.Contains("=== HomePage", list);
        // Home held only Garage, so its count drops to 0.
        Assert.Contains("[row] Home | Wallboxes: 0", list);
    }
}
