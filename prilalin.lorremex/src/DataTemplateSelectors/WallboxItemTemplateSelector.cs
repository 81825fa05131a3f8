using prilalin.lorremex.Features.Wallbox.Details;

namespace prilalin.lorremex.DataTemplateSelectors;

/// <summary>
/// Content of a tab of the wallbox page: dashboard, sessions (telemetry) or configuration, chosen
/// by the tab's WallboxTabsDto.
/// </summary>
public class WallboxItemTemplateSelector : DataTemplateSelector
{
    public DataTemplate DashboardTemplate { get; set; }
    public DataTemplate TelemetryTemplate { get; set; }
    public DataTemplate ConfigurationTemplate { get; set; }

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
        return (item as WallboxTabsDto)?.Idx switch
        {
            WallboxTabsDto.EnumWallboxTab.Telemetry => TelemetryTemplate,
            WallboxTabsDto.EnumWallboxTab.Configuration => ConfigurationTemplate,
            _ => DashboardTemplate,
        };
    }
}
