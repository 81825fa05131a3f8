namespace prilalin.lorremex.Features.Network;

/// <summary>
/// Content of the wallboxes tab of NetworkPage (NetworkPage.xaml): the Wallboxes view bound to the
/// page's NetworkViewModel.
/// </summary>
public partial class NetworkPageWallboxesTab : ContentView
{
    public NetworkPageWallboxesTab()
    {
        InitializeComponent();
    }
}

/// <summary>
/// Content of the telemetry tab of NetworkPage (NetworkPage.TelemetryTab.xaml): the network's Recharges view
/// bound to the page's NetworkViewModel.
/// </summary>
public partial class NetworkPageTelemetryTab : ContentView
{
    public NetworkPageTelemetryTab()
    {
        InitializeComponent();
    }
}
