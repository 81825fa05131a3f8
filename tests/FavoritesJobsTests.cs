/*
 * Drives the app through PhoneScript, which runs a list of text commands (tab, tap, type, answer,
 * back, offline, online, wait) and returns the screen text; each test checks the text printed
 * after one command, found with PhoneScript.After. The outer tests use the default backend seed.
 * The nested WithOtherBackendData tests first build an OtherSeed, which writes a changed copy of
 * seed.json to a temp file and points BACKEND_SEED at it, and only then start the phone so that it
 * reads the changed data. The using declarations dispose in reverse order, so the phone stops
 * before the variable is cleared and the file deleted.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace prilalin.lorremex.Tests;

/// <summary>The favourites tab, the info popup, the forced update, the
/// firmware download centre, an offline edit and the support links, run on the phone stand-in.</summary>
public class FavoritesJobsTests
{
    /// <summary>
    /// Opens the Garage wallbox of the Home network, taps the empty star icon to make it a
    /// favourite, then switches to the Favorites tab.
    /// </summary>
    private static readonly string[] StarTheWallbox =
        ["tab Networks", "tap Home", "tap Garage", "tap ico_favorite_empty", "tab Favorites"];

    [Fact]
    public void AStarredWallboxIsListedWithItsLiveState()
    {
        using var phone = new PhoneScript();

        // The final wait step comes before the output is read, and the state check below looks
        // only at the text after it.
        var output = phone.Run(PhoneScript.FirstLogin.Concat(StarTheWallbox).Append("wait connected").ToArray());

        Assert.Contains("No wallboxes.", PhoneScript.After(output, "back"));
        // The state comes from the backend's remote info of the wallbox's socket (a vehicle plugged in).
        Assert.Matches(@"(?i)\[row\] Garage \| Standalone \| [^|]*connected", PhoneScript.After(output, "wait connected"));
    }

    [Fact]
    public void TheListShowsAChangeMadeToAFavouriteWallbox()
    {
        using var phone = new PhoneScript();
        // Renames Garage to Carport through the configuration details, confirms with OK, then
        // backs out twice so the favourites list is on screen again.
        string[] rename = ["tap Garage", "tab Configuration", "tap Details", "tap Change name", "type Garage = Carport", "tap Save", "answer OK", "back", "back"];

        var output = phone.Run(PhoneScript.FirstLogin.Concat(StarTheWallbox).Concat(rename).ToArray());

        var list = PhoneScript.After(output, "back");
        Assert.Contains("=== FavoritesPage", list);
        Assert.Contains("[row] Carport", list);
    }

    [Fact]
    public void TheInfoPopupShowsOnlyOnce()
    {
        using var phone = new PhoneScript();

        var first = phone.Run(PhoneScript.FirstLogin);
        // A second Run on the same PhoneScript acts as a relaunch, so the popup not showing again
        // means the app kept its record of having shown it.
        var restart = phone.Run("screen");

        Assert.Contains("=== popup PopupInfoPage ===\nWelcome\nNews from the backend stand-in.", PhoneScript.After(first, "tap Next"));
        Assert.Contains("=== FavoritesPage", PhoneScript.After(restart, "screen"));
        Assert.DoesNotContain("PopupInfoPage", restart);
    }

    [Fact]
    public void GoingOfflineChangingTheAccessModeAndComingBackUploadsIt()
    {
        using var phone = new PhoneScript();
        // Goes offline while inside the wallbox, selects Unlocked charger and confirms, then comes
        // back online and reopens the same lock page.
        string[] edit =
        [
            "tab Networks", "tap Home", "tap Garage", "offline", "tab Configuration", "tap Lock / unlock", "tap Unlocked charger",
            "tap Confirm", "online", "tap Home", "tap Garage", "tab Configuration", "tap Lock / unlock"
        ];

        var output = phone.Run(PhoneScript.FirstLogin.Concat(edit).ToArray());

        // Confirming while offline is answered with the online-only message.
        Assert.Contains("You must be online to continue.", PhoneScript.After(output, "tap Confirm"));
        Assert.Contains("=== HomePage", PhoneScript.After(output, "online"));
        // Reopened online, the page shows what the backend holds for the wallbox.
        Assert.Contains("Unlocked charger\n[radio] (•)", PhoneScript.After(output, "tap Lock / unlock"));
    }

    [Fact]
    public void TheSupportLinksOpenTheirAddresses()
    {
        using var phone = new PhoneScript();

        // Each support entry is tapped in turn, and the output reports which address the browser
        // is asked to open.
        var output = phone.Run(PhoneScript.FirstLogin.Concat(["tab Support", "tap Manuals", "tap Contact us"]).ToArray());

        Assert.Contains("(browser opens https://vendor.example/download-center/)", PhoneScript.After(output, "tap Manuals"));
        Assert.Contains("(browser opens https://support.vendor.example/portal/en/newticket)", PhoneScript.After(output, "tap Contact us"));
    }

    /// <summary>Jobs that need other backend data than the seed: the backend stand-in reads the
    /// seed file named by BACKEND_SEED, a variable every phone started meanwhile inherits, so these
    /// run alone.</summary>
    [Collection(nameof(OtherSeedCollection))]
    public class WithOtherBackendData
    {
        [Fact]
        public void AHigherMinimumAppVersionBlocksTheAppOnTheUpdatePage()
        {
            // Raises the minimum app version in the seed to 9.0.0 before the phone starts.
            using var seed = new OtherSeed(s => s["appConfiguration"]!["appVersion"] = "9.0.0");
            using var phone = new PhoneScript();

            var output = phone.Run(PhoneScript.FirstLogin.Concat(["tab Networks", "tap Update"]).ToArray());

            // The update page appears straight after the login's Next step and is still shown
            // after trying the Networks tab, so navigation stays blocked.
            Assert.Contains("=== UpdateAppVersionPage", PhoneScript.After(output, "tap Next"));
            Assert.Contains("=== UpdateAppVersionPage", PhoneScript.After(output, "tab Networks"));
            // The Update button opens the app's store listing.
            Assert.Contains("(opens https://play.google.com/store/apps/details?id=com.example.app)", PhoneScript.After(output, "tap Update"));
        }

        [Fact]
        public void TheFirmwareReminderShowsWhenTheInternetReturns()
        {
            using var seed = new OtherSeed(s =>
            {
                // Assigns firmware packages to the first wallbox in the seed, which gives it
                // pending updates.
                s["evses"]![0]!["_assignedStm"] = "db07-stm-1.3.0";
                s["evses"]![0]!["_assignedEsp"] = "db07-esp-1.3.0";
            });
            using var phone = new PhoneScript();

            // Dropping and restoring the connection is what prompts the reminder; the wait step
            // holds until its text appears.
            var output = phone.Run(PhoneScript.FirstLogin.Concat(["offline", "online", "wait Updates are available"]).ToArray());

            Assert.Contains(">>> alert: Warning | Updates are available for your wallboxes.", PhoneScript.After(output, "wait Updates are available"));
        }

        [Fact]
        public void DownloadingTheAssignedFirmwareStoresIt()
        {
            using var seed = new OtherSeed(s =>
            {
                s["evses"]![0]!["_assignedStm"] = "db07-stm-1.3.0";
                s["evses"]![0]!["_assignedEsp"] = "db07-esp-1.3.0";
            });
            using var phone = new PhoneScript();
            // Accepts the download prompt, downloads the package, leaves with End and then reopens
            // the list through the updates entry.
            string[] download = ["tab Networks", "answer Download now", "tap Download", "tap End", "tap Updates are available"];

            var output = phone.Run(PhoneScript.FirstLogin.Concat(download).ToArray());

            Assert.Contains("[button] Download", PhoneScript.After(output, "answer Download now"));
            // Reopened, the list is read again from the packages stored on the phone.
            var reopened = PhoneScript.After(output, "tap Updates are available");
            // The stored package is listed by profile, both firmware versions and its size, with
            // only a Details button.
            Assert.Contains("[row] DB07 | 1.3.0 - 1.3.0 | 8 KB | [button] Details", reopened);
            Assert.DoesNotContain("[button] Download", reopened);
        }
    }

    /// <summary>The backend seed with a change, named by BACKEND_SEED while it lives.</summary>
    private sealed class OtherSeed : IDisposable
    {
        /// <summary>
        /// Each OtherSeed gets its own temp file, deleted again in Dispose.
        /// </summary>
        private readonly string _path = Path.GetTempFileName();

        public OtherSeed(Action<JsonNode> change)
        {
            // The base seed is read from seed.json in the test output folder, and the change is
            // applied to the parsed tree before it is written.
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")))!;
            change(seed);
            File.WriteAllText(_path, seed.ToJsonString());
            // The variable is process-wide, so every phone started while this object lives reads
            // the changed seed.
            Environment.SetEnvironmentVariable("BACKEND_SEED", _path);
        }

        public void Dispose()
        {
            // The variable is cleared before the file is deleted.
            Environment.SetEnvironmentVariable("BACKEND_SEED", null);
            File.Delete(_path);
        }
    }
}

/// <summary>
/// Parallel runs are disabled for this collection because BACKEND_SEED is shared by the whole
/// process.
/// </summary>
[CollectionDefinition(nameof(OtherSeedCollection), DisableParallelization = true)]
public class OtherSeedCollection;
