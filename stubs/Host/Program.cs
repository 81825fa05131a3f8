// Stand-in for the phone (not a product part): starts the backend stand-in, gives MAUI what a
// phone gives it, starts the app as a phone would and is its screen, driven by one command a line.
//   dotnet run --project stubs/Host [-- --data <folder>] [--port <n>] [--serial <wallbox serial>]
// or the variables HOST_DATA, HOST_PORT, PRILALIN_WALLBOX_SERIAL. Commands: screen, tap <text>,
// type <field> = <text>, toggle <text>, pick <field> = <item>, answer <button>, back, tab <title>,
// wait <text>, offline, online, bluetooth on|off, scan <code>, quit.
using System.Reflection;
using Backend;
using HarmonyLib;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;
using Microsoft.Extensions.DependencyInjection;
using prilalin.lorremex;
using prilalin.lorremex.repositories;

namespace Host;

public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        string Option(string name, string variable, string fallback)
        {
            var i = Array.IndexOf(args, name);
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : Environment.GetEnvironmentVariable(variable) ?? fallback;
        }

        var data = Path.GetFullPath(Option("--data", "HOST_DATA", Path.Combine(Path.GetTempPath(), "prilalin-phone")));
        var port = int.Parse(Option("--port", "HOST_PORT", "0"));
        var serial = Option("--serial", "PRILALIN_WALLBOX_SERIAL", null);

        await using var backend = await BackendServer.StartAsync(port);
        Environment.SetEnvironmentVariable("PRILALIN_WebApiBaseAddress", backend.BaseAddress);
        Environment.SetEnvironmentVariable("PRILALIN_IdentityAuthorityUrl", backend.Authority);
        if (serial != null) Plugin.BLE.Simulator.Wallbox.SerialNumber = serial;
        Plugin.BLE.Simulator.Wallbox.StateReported += w => backend.Store.Report(w.Serial, w.EvseState, w.SessionUser, w.SessionId, w.ChargingWatts, w.Versions.Esp32, w.Versions.Stm32);
        Plugin.BLE.Simulator.Wallbox.IsThreePhase = sn => backend.Store.ProfileOf(sn).B("_threePhase");
        Plugin.BLE.Simulator.Wallbox.ImageVersion = image => backend.Store.Firmware.FirstOrDefault(f => backend.Store.FirmwareBytes[f.S("id")].AsSpan().SequenceEqual(image))?.S("version");
        DatabaseSettings.DatabasePath = Path.Combine(data, "prilalinlorremex.db3");

        var ui = new UiThread();
        Essentials.Install(data, ui);
        var phone = await Phone.StartAsync(ui);
        Console.WriteLine(phone.Screen.Render());

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;
            if (line == "quit") break;
            Console.WriteLine($"> {line}");
            Console.WriteLine(await phone.RunAsync(line));
        }
        return 0;
    }
}

/// <summary>The app running on the phone: its window, its screen, and the commands on it.</summary>
public class Phone : IPlatformApplication
{
    private readonly UiThread _ui;
    private Screen _screen;

    private Phone(UiThread ui) => _ui = ui;

    public IServiceProvider Services { get; private set; }
    public IApplication Application { get; private set; }
    public Screen Screen => _screen;

    public static async Task<Phone> StartAsync(UiThread ui)
    {
        var phone = new Phone(ui);
        PagesArePlatformEnabled();
        DependencyService.Register<Microsoft.Maui.Controls.Internals.IFontNamedSizeService, NamedSizes>();
        await ui.Run(() =>
        {
            var app = MauiProgram.CreateMauiApp();
            phone.Services = new PhoneServices(app.Services, () => phone._screen);
            IPlatformApplication.Current = phone;
            phone.Application = app.Services.GetRequiredService<IApplication>();

            var context = new MauiContext(phone.Services);
            var window = (Window)phone.Application.CreateWindow(new ActivationState(context));
            phone._screen = new Screen(window);
            var handler = new WindowHandler();
            handler.SetMauiContext(context);
            window.Handler = handler;
            ((IWindow)window).Created();
            ((IWindow)window).Activated();
        });
        await phone.SettleAsync();
        return phone;
    }

    /// <summary>Carries out one command on the UI thread, waits for the app to settle and returns
    /// what the screen shows then.</summary>
    public async Task<string> RunAsync(string line)
    {
        var space = line.IndexOf(' ');
        var (command, rest) = space < 0 ? (line, "") : (line[..space], line[(space + 1)..].Trim());
        var (field, value) = Screen.Split(rest);
        string failure = null;

        if (command == "wait")
            return await WaitAsync(rest);

        await _ui.Run(async () =>
        {
            var done = command switch
            {
                "screen" => true,
                "tap" => _screen.Tap(rest),
                "type" => _screen.Type(field, value ?? ""),
                "toggle" => _screen.Toggle(rest),
                "pick" => _screen.Pick(field, value ?? ""),
                "answer" => _screen.Answer(rest),
                "tab" => _screen.Tab(rest),
                "scan" => _screen.Scan(rest),
                "back" => await BackAsync(),
                "offline" => Online(false),
                "online" => Online(true),
                "bluetooth" => Bluetooth(rest),
                _ => false
            };
            if (!done) failure = $"! cannot {line}";
        });
        await SettleAsync();
        return failure is null ? _screen.Render() : failure + Environment.NewLine + _screen.Render();
    }

    private static bool Online(bool online)
    {
        Essentials.Connectivity.Set(online);
        return true;
    }

    private static bool Bluetooth(string state)
    {
        if (!Enum.TryParse<Plugin.BLE.Abstractions.Contracts.BluetoothState>(state, true, out var radio)) return false;
        ((Plugin.BLE.Simulator.BluetoothLE)Plugin.BLE.CrossBluetoothLE.Current).SetState(radio);
        return true;
    }

    private async Task<bool> BackAsync()
    {
        if (_screen.ClosePicker())
            return true;
        if (_screen.CurrentPopup is { } popup)
            return await popup.DismissByTappingOutsideAsync();
        _screen.CurrentPage?.SendBackButtonPressed();
        return true;
    }

    private async Task<string> WaitAsync(string text)
    {
        var until = DateTime.UtcNow.AddSeconds(60);
        string screen;
        while (!(screen = await RenderAsync()).Contains(text, StringComparison.OrdinalIgnoreCase) && DateTime.UtcNow < until)
            await Task.Delay(200);
        return screen.Contains(text, StringComparison.OrdinalIgnoreCase) ? screen : $"! \"{text}\" did not show" + Environment.NewLine + screen;
    }

    private async Task<string> RenderAsync()
    {
        string screen = null;
        await _ui.Run(() => screen = _screen.Render());
        return screen;
    }

    private Page _shown;

    /// <summary>A page that comes on screen appears, as a renderer would make it, and the one it
    /// covers disappears.</summary>
    private bool ShowCurrentPage()
    {
        var page = _screen.CurrentPage;
        if (page == _shown) return false;
        _shown?.SendDisappearing();
        _shown = page;
        page?.SendAppearing();
        return true;
    }

    /// <summary>Waits until the UI thread has had nothing to do for a while and no loader shows.</summary>
    public async Task SettleAsync()
    {
        var quiet = 0;
        var until = DateTime.UtcNow.AddSeconds(20);
        while (quiet < 6 && DateTime.UtcNow < until)
        {
            await Task.Delay(100);
            // The loader on top means the app works; under a popup or an alert it waits for the user.
            var busy = _ui.IsBusy || (CommunityToolkit.Maui.Views.Popup.OpenPopups.LastOrDefault()?.GetType().Name == "LoadingView" && _screen.CurrentDialog is null);
            var changed = false;
            if (!busy) await _ui.Run(() => changed = ShowCurrentPage());
            quiet = busy || changed ? 0 : quiet + 1;
        }
        if (Environment.GetEnvironmentVariable("HOST_DEBUG") != null && quiet < 6)
            Console.WriteLine($"(not settled: ui busy {_ui.IsBusy}, popups {string.Join(",", CommunityToolkit.Maui.Views.Popup.OpenPopups.Select(p => p.GetType().Name))})");
    }

    /// <summary>No renderer connects the pages, so they are marked as shown on a platform; else
    /// MAUI holds their alerts back until a renderer would have shown them.</summary>
    private static void PagesArePlatformEnabled()
    {
        var getter = AccessTools.PropertyGetter(typeof(VisualElement), "IsPlatformEnabled");
        new Harmony("host.pages").Patch(getter, postfix: new HarmonyMethod(typeof(Phone).GetMethod(nameof(PlatformEnabled), BindingFlags.Static | BindingFlags.NonPublic)));
    }

    private static void PlatformEnabled(VisualElement __instance, ref bool __result) => __result |= __instance is Page;
}

/// <summary>The window's platform side: no platform view, only the context MAUI asks it for.</summary>
public class WindowHandler() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow, WindowHandler>())
{
    protected override object CreatePlatformElement() => new object();
}

/// <summary>The app's services, plus the three dialogs MAUI asks the phone to show.</summary>
public class PhoneServices(IServiceProvider app, Func<Screen> screen) : IServiceProvider, IKeyedServiceProvider
{
    public object GetService(Type serviceType) => serviceType == typeof(IServiceProvider) ? this : app.GetService(serviceType);

    public object GetKeyedService(Type serviceType, object serviceKey) => serviceKey switch
    {
        "Microsoft.Maui.Controls.DisplayAlert" => (Func<Page, AlertArguments, Task<bool>>)((p, a) => screen().Alert(p, a)),
        "Microsoft.Maui.Controls.DisplayActionSheet" => (Func<Page, ActionSheetArguments, Task<string>>)((p, a) => screen().ActionSheet(p, a)),
        "Microsoft.Maui.Controls.DisplayPrompt" => (Func<Page, PromptArguments, Task<string>>)((p, a) => screen().Prompt(p, a)),
        _ => (app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey)
    };

    public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
        GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} keyed {serviceKey}.");
}

/// <summary>The sizes a phone gives the named font sizes ("Small", "Large"…) of the XAML.</summary>
#pragma warning disable CS0612, CS0618
public class NamedSizes : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small => 12,
        NamedSize.Medium => 16,
        NamedSize.Large => 20,
        NamedSize.Title => 24,
        NamedSize.Header => 28,
        _ => 14
    };
}
