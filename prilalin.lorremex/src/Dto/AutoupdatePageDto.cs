/*
 * Carries a wallbox and its flags to the auto-update page. The constructor is private, so one of
 * the three factories must be used, and each factory fixes both flags; as a result, IsPairing and
 * IsFromOcppPage are never both true.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

/// <summary>
/// Input of the auto-update page. Only the pairing factory carries a device profile; the edit
/// factories leave it null.
/// </summary>
public class AutoupdatePageDto
{
    public NetworkWallboxDto NetworkWallbox { get; }
    public DeviceProfileDto DeviceProfileDto { get; }
    public bool IsPairing { get; }
    public bool IsFromOcppPage { get; }

    private AutoupdatePageDto(NetworkWallboxDto networkWallbox, DeviceProfileDto deviceProfileDto, bool isPairing, bool isFromOcppPage)
    {
        NetworkWallbox = networkWallbox;
        DeviceProfileDto = deviceProfileDto;
        IsPairing = isPairing;
        IsFromOcppPage = isFromOcppPage;
    }

    /// <summary>
    /// The only factory that sets IsPairing to true.
    /// </summary>
    internal static AutoupdatePageDto Create(NetworkWallboxDto networkWallbox, DeviceProfileDto deviceProfileDto)
    {
        return new AutoupdatePageDto(networkWallbox, deviceProfileDto, true, false);
    }

    internal static AutoupdatePageDto Edit(NetworkWallboxDto networkWallbox)
    {
        return new AutoupdatePageDto(networkWallbox, null, false, false);
    }

    /// <summary>
    /// Same as Edit, except that IsFromOcppPage is true; this is the only way to set that flag.
    /// </summary>
    internal static AutoupdatePageDto EditFromOcpp(NetworkWallboxDto networkWallbox)
    {
        return new AutoupdatePageDto(networkWallbox, null, false, true);
    }
}
