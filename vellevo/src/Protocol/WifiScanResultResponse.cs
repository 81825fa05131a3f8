
/*
 * One Wi-Fi scan entry: network SSID, signed RSSI and channel number.
 */
using static vellevo.VelleVoEncoder;

namespace vellevo.Protocol;

public class WifiScanResultResponse : BaseResponse
{
    public string NetworkSSID { get; set; }
    public sbyte Rssi { get; set; }
    public byte Channel { get; set; }
}
