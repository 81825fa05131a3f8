namespace prilalin.lorremex.common.Dtos;

/// <summary>
/// Unknown is zero so an unset value reads as Unknown.
/// </summary>
public enum ConnectivityTypeForScenario
{
    Unknown = 0,
    Ethernet,
    Stick4G,
    WiFi,
    // Names the app's pages use for the connections above.
    Wifi = WiFi,
    Cellular = Stick4G,
    NetworkWired = Ethernet,
    NetworkWifi = WiFi,
    NetworkMobile = Stick4G,
    // Network scenarios the BLE layer writes to the wallbox.
    IP_OUT,
    IP_LOCALE,
    PPPO
}
