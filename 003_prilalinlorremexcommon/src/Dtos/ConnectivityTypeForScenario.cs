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
    // Network scenarios the BLE layer writes to the wallbox.
    IP_OUT,
    IP_LOCALE,
    PPPO
}
