using prilalin.lorremex.Features.User;

namespace prilalin.lorremex.DataTemplateSelectors;

/// <summary>
/// Content of a tab of the user page: sessions (telemetry), user details or vehicle, chosen by the
/// tab's UserTabsDto.
/// </summary>
public class UserItemTemplateSelector : DataTemplateSelector
{
    public DataTemplate TelemetryTemplate { get; set; }
    public DataTemplate UserTemplate { get; set; }
    public DataTemplate VehicleTemplate { get; set; }

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
        return (item as UserTabsDto)?.Idx switch
        {
            UserTabsDto.EnumUserTab.User => UserTemplate,
            UserTabsDto.EnumUserTab.Vehicle => VehicleTemplate,
            _ => TelemetryTemplate,
        };
    }
}
