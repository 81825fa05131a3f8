using prilalin.lorremex.Features.Network.User;

namespace prilalin.lorremex.DataTemplateSelectors;

/// <summary>
/// Content of a tab of the network members page: the member list or the RFID card list, chosen by
/// the tab's NetworkMemberTabsDto.
/// </summary>
public class NetworkMembersRfidItemTemplateSelector : DataTemplateSelector
{
    public DataTemplate MembersTemplate { get; set; }
    public DataTemplate RfidsTemplate { get; set; }

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
        return item is NetworkMemberTabsDto { Idx: NetworkMemberTabsDto.EnumNetworkMemberTab.Rfids }
            ? RfidsTemplate
            : MembersTemplate;
    }
}
