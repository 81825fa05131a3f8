/*
 * Carries the chosen network type to the layout information page; the constructor is public, so
 * Create is only a shortcut.
 */
using prilalin.lorremex.common.Dtos.Types;

namespace prilalin.lorremex.Dto;

public class LayoutInformationPageDto
{
    public NetworkType LayoutType { get; set; }

    public LayoutInformationPageDto(NetworkType _layoutType)
    {
        LayoutType = _layoutType;
    }

    internal static LayoutInformationPageDto Create(NetworkType networkLayouts)
    {
        return new LayoutInformationPageDto(networkLayouts);
    }
}
