using CommunityToolkit.Mvvm.ComponentModel;

namespace prilalin.lorremex.Features.Network;

/// <summary>
/// One tab of the network page. Idx tells NetworkItemTemplateSelector which content to show; the
/// tab header shows Name and IsSelected.
/// </summary>
public partial class NetworkTabsDto : ObservableObject
{
    public enum EnumNetworkTab
    {
        Wallboxes,
        Telemetry,
        Settings,
        Energy,
    }

    [ObservableProperty] private EnumNetworkTab _idx;
    [ObservableProperty] private string _name;
    [ObservableProperty] private bool _isSelected;

    public NetworkTabsDto(EnumNetworkTab idx, string name, bool isSelected)
    {
        Idx = idx;
        Name = name;
        IsSelected = isSelected;
    }
}
