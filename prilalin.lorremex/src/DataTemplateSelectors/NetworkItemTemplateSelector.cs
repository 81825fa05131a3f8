using prilalin.lorremex.Features.Network;

namespace prilalin.lorremex.DataTemplateSelectors;

/// <summary>
/// Content of a tab of the network page: wallboxes, sessions (telemetry), settings or energy,
/// chosen by the tab's NetworkTabsDto.
/// </summary>
public class NetworkItemTemplateSelector : DataTemplateSelector
{
    public DataTemplate WallboxesTemplate { get; set; }
    public DataTemplate TelemetryTemplate { get; set; }
    public DataTemplate SettingsTemplate { get; set; }
    public DataTemplate EnergyTemplate { get; set; }

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
        return (item as NetworkTabsDto)?.Idx switch
        {
            NetworkTabsDto.EnumNetworkTab.Telemetry => TelemetryTemplate,
            NetworkTabsDto.EnumNetworkTab.Settings => SettingsTemplate,
            NetworkTabsDto.EnumNetworkTab.Energy => EnergyTemplate,
            _ => WallboxesTemplate,
        };
    }
}
