using CommunityToolkit.Maui.Views;
using Host;
using prilalin.lorremex.repositories;
using Xunit;

namespace prilalin.lorremex.Tests;

/// <summary>
/// Every page and popup the app registers opens, through the app's own container, so a missing
/// style, converter, resource key or XAML type fails here instead of on a user's screen.
/// </summary>
[Collection("Database")]
public class PagesTests(TempFolder folder)
{
    [Fact]
    public async Task EveryRegisteredPageAndPopupOpens()
    {
        var (ui, phone) = await StartPhoneAsync(folder);

        var views = typeof(MauiProgram).Assembly.GetTypes()
            .Where(t => !t.IsAbstract && (typeof(Page).IsAssignableFrom(t) || typeof(Popup).IsAssignableFrom(t)));
        var opened = new List<string>();
        var failures = new List<string>();
        await ui.Run(() =>
        {
            foreach (var view in views)
            {
                try
                {
                    if (phone.Services.GetService(view) != null) opened.Add(view.Name);
                }
                catch (Exception e)
                {
                    while (e.InnerException != null) e = e.InnerException;
                    failures.Add($"{view.Name}: {e.Message}");
                }
            }
        });

        Assert.True(failures.Count == 0, string.Join(Environment.NewLine, failures));
        Assert.True(opened.Count >= 70, string.Join(", ", opened));
    }

    private static Task<(UiThread Ui, Phone Phone)> _phone;

    /// <summary>The app on the phone stand-in, started once in this process (MAUI's statics allow one).</summary>
    public static Task<(UiThread Ui, Phone Phone)> StartPhoneAsync(TempFolder folder) => _phone ??= StartAsync(folder);

    private static async Task<(UiThread, Phone)> StartAsync(TempFolder folder)
    {
        DatabaseSettings.DatabasePath = Path.Combine(folder.Path, "pages.db3");
        var ui = new UiThread();
        Essentials.Install(Path.Combine(folder.Path, "phone"), ui);
        return (ui, await Phone.StartAsync(ui));
    }
}
