using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.common.Extensions;

public static class CompatibilityExtensions
{
    /// <summary>
    /// The compatibility entry of one device profile, or null when the profile has none.
    /// </summary>
    public static CommandsCompatibilityDto ForDeviceProfile(this IEnumerable<CommandsCompatibilityDto> compatibilities, string deviceProfileName) =>
        compatibilities?.FirstOrDefault(x => x.DeviceProfileName == deviceProfileName);

    /// <summary>
    /// A command runs over BLE only when it is listed for the profile and both firmware versions
    /// reach its BLE minimum; a minimum left empty is no bound.
    /// </summary>
    public static bool CanExecuteBleCommand(this CommandsCompatibilityDto compatibility, DeviceCommand command, string esp, string stm)
    {
        var entry = compatibility?.Commands?.FirstOrDefault(x => x.Command == command);
        if (entry is null)
            return false;

        var min = entry.MinVersionForBle;
        return (min?.Esp32Version == null || new Version(esp).CompareTo(new Version(min.Esp32Version)) >= 0)
            && (min?.StmVersion == null || new Version(stm).CompareTo(new Version(min.StmVersion)) >= 0);
    }

    /// <summary>
    /// True when a wallbox of the network shares power dynamically, i.e. runs in dynamic mode.
    /// </summary>
    public static bool IsNetworkDynamicPs(this NetworkDto network, IEnumerable<IWallboxDto> wallboxes) =>
        wallboxes.SafeAny(x => x.WallboxAttribute.OperationgMode == BleModel.EVSEOperationgMode.Dynamic);
}
