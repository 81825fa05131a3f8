using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Network;

public partial class NetworkPage : BasePage
{
    /// <summary>
    /// Wallboxes tab: the content of NetworkPage.xaml (NetworkPageWallboxesTab).
    /// </summary>
    private sealed class WallboxesTemplateContent
    {
        internal NetworkPage root;

        internal object LoadDataTemplate() => new NetworkPageWallboxesTab();
    }

    /// <summary>
    /// Telemetry tab, the network's recharges: the content of NetworkPage.TelemetryTab.xaml (NetworkPageTelemetryTab).
    /// </summary>
    private sealed class TelemetryTemplateContent
    {
        internal NetworkPage root;

        internal object LoadDataTemplate() => new NetworkPageTelemetryTab();
    }

    /// <summary>
    /// Settings tab: built by LoadSettingsTemplate (NetworkPage.SettingsTemplate).
    /// </summary>
    private sealed class SettingsTemplateContent
    {
        internal NetworkPage root;

        internal object LoadDataTemplate() => root.LoadSettingsTemplate();
    }

    /// <summary>
    /// Tab header: one TabItemView per NetworkTabsDto, built by the page's LoadDataTemplate (NetworkPage.TabHeaderTemplate).
    /// </summary>
    private sealed class TabHeaderTemplateContent
    {
        internal NetworkPage root;

        internal object LoadDataTemplate() => root.LoadDataTemplate();
    }
}
