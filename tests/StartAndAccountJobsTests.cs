using Xunit;

namespace prilalin.lorremex.Tests;

/// <summary>Jobs A1–A6: the app's start, login, registration, privacy and logout, run on the
/// phone stand-in against the backend and identity stand-ins.</summary>
public class StartAndAccountJobsTests
{
    [Fact]
    public void FirstStartShowsTheIntroThenTheLoginThenTheTabs()
    {
        using var phone = new PhoneScript();

        var output = phone.Run(PhoneScript.FirstLogin);

        Assert.Contains("=== IntroPage", output.Split("> tap Skip")[0]);
        Assert.Contains("[button] Log in", PhoneScript.After(output, "tap Skip"));
        Assert.Contains("tabs: [Favorites] | Networks | User | Support", PhoneScript.After(output, "back"));
    }
}
