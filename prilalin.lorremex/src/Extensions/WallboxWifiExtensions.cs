using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Extensions;

/// <summary>
/// The Wi-Fi credentials a wallbox is given while it is paired or edited.
/// </summary>
public static class WallboxWifiExtensions
{
    public static bool IsSsidMissing(this IWallboxDto wallbox) =>
        string.IsNullOrWhiteSpace(wallbox.WallboxAttribute.WifiSSID);

    /// <summary>
    /// Spaces typed around the network name or the password are not part of them.
    /// </summary>
    public static void TrimWifi(this IWallboxDto wallbox)
    {
        wallbox.WallboxAttribute.WifiSSID = wallbox.WallboxAttribute.WifiSSID?.Trim();
        wallbox.WifiPassword = wallbox.WifiPassword?.Trim();
    }

    public static void EraseWifi(this IWallboxDto wallbox)
    {
        wallbox.WallboxAttribute.WifiSSID = string.Empty;
        wallbox.WifiPassword = string.Empty;
    }
}
