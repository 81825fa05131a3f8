/*
 * Wi-Fi states, numbered implicitly from 0 (Uninitialized, the default) to 7 (Scanning).
 */
namespace prilalin.lorremex.common.BleModel
{
    public enum WifiState
    {
        Uninitialized,

        Stopped,

        Starting,

        Idle,

        Connecting,

        Negotiating,

        Connected,

        Scanning
    }
}
