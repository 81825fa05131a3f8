// Stand-in for Plugin.BLE (not served here): namespace Plugin.BLE.Abstractions.Exceptions, imported
// by the app; the stand-in throws this when the wallbox cannot be reached.
namespace Plugin.BLE.Abstractions.Exceptions;

public class DeviceConnectionException(string message) : Exception(message);
