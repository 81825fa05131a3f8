/*
 * Describes one connection request by serial number, optionally with a device id and a
 * firmware-check flag; it can be built only through the static factories.
 */
namespace prilalin.lorremex.BLE.ConnectionWrapper;

public class ConnectBleRequest
{
    private ConnectBleRequest(string serialNumber, Guid bleDeviceId, bool checkFw)
    {
        SerialNumber = serialNumber;
        BleDeviceId = bleDeviceId;
        CheckFw = checkFw;
    }
    public string SerialNumber { get; }
    public Guid BleDeviceId { get; }
    public bool CheckFw { get; }
    /// <summary>
    /// A request counts as known only when a non-empty Guid was given, and both serial-number
    /// factories store Guid.Empty, so they always yield false.
    /// </summary>
    public bool IsKnownDevice => BleDeviceId != Guid.Empty;

    public static ConnectBleRequest FromSerialNumber(string serialNumber, bool checkFw) => new ConnectBleRequest(serialNumber, Guid.Empty, checkFw);
    public static ConnectBleRequest FromSerialNumber(string serialNumber)=>new ConnectBleRequest(serialNumber, Guid.Empty, false);
    public static ConnectBleRequest FromBleDeviceId(Guid bleDeviceId, string serialNumber, bool checkFw) => new ConnectBleRequest(serialNumber,bleDeviceId, checkFw);
}
