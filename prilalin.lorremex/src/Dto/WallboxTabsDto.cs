using CommunityToolkit.Mvvm.ComponentModel;

namespace prilalin.lorremex.Features.Wallbox.Details;

/// <summary>
/// One tab of the wallbox page. Idx tells WallboxItemTemplateSelector which content to show; the
/// tab header shows Name and IsSelected.
/// </summary>
public partial class WallboxTabsDto : ObservableObject
{
    public enum EnumWallboxTab
    {
        Dashboard,
        Telemetry,
        Configuration,
    }

    [ObservableProperty] private EnumWallboxTab _idx;
    [ObservableProperty] private string _name;
    [ObservableProperty] private bool _isSelected;

    public WallboxTabsDto(EnumWallboxTab idx, string name, bool isSelected)
    {
        Idx = idx;
        Name = name;
        IsSelected = isSelected;
    }
}
