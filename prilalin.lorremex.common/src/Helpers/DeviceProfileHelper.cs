namespace prilalin.lorremex.common.Helpers;

/// <summary>
/// A serial number starts with the two-digit production year, followed by the four-character
/// device profile code, e.g. "23DB070001" is a "DB07".
/// </summary>
public static class DeviceProfileHelper
{
    private const int ProfileStart = 2;
    private const int ProfileLength = 4;

    /// <summary>
    /// Null when the serial is too short to hold a profile code.
    /// </summary>
    public static string GetNameBySerialNumber(string serialNumber) =>
        serialNumber == null || serialNumber.Length < ProfileStart + ProfileLength
            ? null
            : serialNumber.Substring(ProfileStart, ProfileLength);
}
