/*
 * End-to-end tests of the app's account flows, each driving a PhoneScript with text commands and
 * checking the screen text it prints. Repeated Run calls on one PhoneScript act as app restarts
 * that keep its stored state; a Run with no commands shows what a fresh start lands on.
 * PhoneScript.After is used to pick out the screens printed after a given command.
 */
using Xunit;

namespace prilalin.lorremex.Tests;

/// <summary>The app's start, login, registration, privacy and logout, run on the
/// phone stand-in against the backend and identity stand-ins.</summary>
public class StartAndAccountJobsTests
{
    [Fact]
    public void FirstStartShowsTheIntroThenTheLoginThenTheTabs()
    {
        using var phone = new PhoneScript();

        var output = phone.Run(PhoneScript.FirstLogin);

        // Splitting on "> tap Skip" keeps only what was shown before the first command, which must
        // be the intro.
        Assert.Contains("=== IntroPage", output.Split("> tap Skip")[0]);
        Assert.Contains("[button] Log in", PhoneScript.After(output, "tap Skip"));
        Assert.Contains("tabs: [Favorites] | Networks | User | Support", PhoneScript.After(output, "back"));
    }

    [Fact]
    public void FinishingTheIntroShowsTheLogin()
    {
        using var phone = new PhoneScript();

        var output = phone.Run("tap Next", "tap Next", "tap Get started");

        Assert.Contains("Share power in a network", PhoneScript.After(output, "tap Next"));
        Assert.Contains("=== LoginPage", PhoneScript.After(output, "tap Get started"));
    }

    [Fact]
    public void ARestartSignsInSilentlyAndShowsTheTabs()
    {
        using var phone = new PhoneScript();
        // The first Run signs in and stores the session; the bare Run below is a restart reading
        // it.
        phone.Run(PhoneScript.FirstLogin);

        var restart = phone.Run();

        Assert.Contains("=== FavoritesPage", restart);
        Assert.Contains("tabs: [Favorites] | Networks | User | Support", restart);
    }

    [Fact]
    public void RegistrationWithAnEmptyFieldShowsTheValidationText()
    {
        using var phone = new PhoneScript();

        // The second "tap Sign up" submits the form with nothing filled in.
        var output = phone.Run("tap Skip", "tap Sign up", "tap Sign up");

        Assert.Contains(">>> alert: Warning | Fill in name, surname and country.", PhoneScript.After(output, "tap Sign up"));
    }

    [Fact]
    public void RegistrationCreatesTheUserOnTheBackend()
    {
        using var phone = new PhoneScript();
        string[] register =
        [
            "tap Sign up", "type Your email = new.user@example.com", "type Your name = Ada", "type Your surname = Rossi",
            "type Password = S3cret!", "type Confirm password = S3cret!", "tap Country", "tap Italy", "tap OK",
            "type ZIP code = 20100", "toggle I have read", "tap Sign up"
        ];

        // The backend (fresh in each run) refuses a second account under the same email, so the
        // second try fails only if the first one created the user there.
        var output = phone.Run(new[] { "tap Skip" }.Concat(register).Append("answer OK").Concat(register).ToArray());

        // Cutting at the last "> answer OK" keeps only the first attempt, so the success alert is
        // looked for there and the refusal in the whole output.
        var first = output[..output.LastIndexOf("> answer OK", StringComparison.Ordinal)];
        Assert.Contains(">>> alert: Info | Your account has been created.", PhoneScript.After(first, "tap Sign up"));
        Assert.Contains("=== LoginPage", PhoneScript.After(output, "answer OK"));
        Assert.Contains(">>> alert: Warning | The account could not be created.", PhoneScript.After(output, "tap Sign up"));
    }

    [Fact]
    public void ThePrivacyPolicyCanBeViewedFromTheLogin()
    {
        using var phone = new PhoneScript();

        var output = phone.Run("tap Skip", "tap privacy policy");

        var privacy = PhoneScript.After(output, "tap privacy policy");
        Assert.Contains("=== PrivacyPage", privacy);
        Assert.Contains("[web] https://vendor.example/privacy-policy-app/", privacy);
    }

    [Fact]
    public void LogoutReturnsToTheLoginAndStaysSignedOut()
    {
        using var phone = new PhoneScript();

        // After logging out, the next bare Run must land on the login page again, so logout has to
        // clear the stored session.
        var output = phone.Run(PhoneScript.FirstLogin.Concat(new[] { "tab User", "tap ico_logout" }).ToArray());
        var restart = phone.Run();

        Assert.Contains("=== LoginPage", PhoneScript.After(output, "tap ico_logout"));
        Assert.Contains("=== LoginPage", restart);
    }
}
