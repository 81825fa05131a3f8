/*
 * Response carrying the Wi-Fi state, the SSID, the IP address, netmask and gateway as strings, and
 * separate error text.
 */
using prilalin.lorremex.common.BleModel;

using static vellevo.VelleVoEncoder;

namespace vellevo.Protocol;

public class GetWifiStateResponse : BaseResponse
{
    public WifiState WifiState { get; set; }
    public string Ssid { get; set; }
    public string IpAddress { get; set; }
    public string Netmask { get; set; }
    public string Gateway { get; set; }

    public string Error { get; set; }
}
