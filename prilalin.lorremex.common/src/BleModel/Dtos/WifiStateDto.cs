/*
 * Snapshot of the Wi-Fi link: its state, addressing, SSID and any error text.
 */
namespace prilalin.lorremex.common.BleModel.Dtos
{
    public class WifiStateDto
    {
        public WifiState WifiState { get; set; }

        public string IpAddress { get; set; }

        public string Netmask { get; set; }

        public string Ssid { get; set; }

        public string Gateway { get; set; }

        public string Error { get; set; }
    }
}
