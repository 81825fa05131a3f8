namespace prilalin.lorremex.common.Dtos;

/// <summary>
/// Unknown is zero so an unset value reads as Unknown.
/// </summary>
public enum ConnectivityTypeForScenario
{
    Unknown = 0,
    Ethernet,
    Stick4G,
    WiFi
}
