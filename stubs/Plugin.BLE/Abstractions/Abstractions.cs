// Stand-in for Plugin.BLE (not served here): namespace Plugin.BLE.Abstractions, the scan filter
// and the connect parameters the app passes to the adapter.
namespace Plugin.BLE.Abstractions;

public class ScanFilterOptions
{
    /// <summary>Only devices advertising one of these names are reported; null or empty reports all.</summary>
    public string[] DeviceNames { get; set; }
}

public readonly struct ConnectParameters(bool autoConnect = false, bool forceBleTransport = false)
{
    public bool AutoConnect { get; } = autoConnect;

    public bool ForceBleTransport { get; } = forceBleTransport;
}
