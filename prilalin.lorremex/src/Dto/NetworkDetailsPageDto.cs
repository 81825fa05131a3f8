/*
 * Carries a network, the selected country and time zone, whether the user is an administrator, and
 * all wallboxes to the network details page.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

internal class NetworkDetailsPageDto
{
    public NetworkDto Network { get; set; }
    public string SelectedCountry { get; set; }
    public string SelectedTimeZone { get; set; }
    public bool IsAdmin { get; set; }
    public IList<IWallboxDto> AllWallboxes { get; set; }
    
    private NetworkDetailsPageDto(NetworkDto networkDto, string selectedCountry, string selectedTimeZone, bool isAdmin, IList<IWallboxDto> allWallboxes)
    {
        Network = networkDto;
        SelectedCountry = selectedCountry;
        SelectedTimeZone = selectedTimeZone;
        IsAdmin = isAdmin;
        AllWallboxes = allWallboxes;
    }
    
    /// <summary>
    /// Every property has a public setter, so the page can change the selection on the same
    /// instance after Create.
    /// </summary>
    internal static NetworkDetailsPageDto Create(NetworkDto networkDto, string selectedCountry, string selectedTimeZone, bool isAdmin, IList<IWallboxDto> allWallboxes)
    {
        return new NetworkDetailsPageDto(networkDto, selectedCountry, selectedTimeZone, isAdmin, allWallboxes);
    }
}
