namespace prilalin.lorremex.Dto.OfflineEdit;

/// <summary>
/// Which offline edits the blocking page sends to the server: the networks' or the wallboxes'.
/// </summary>
public enum OfflineOperatingMode
{
    Network,
    Wallbox
}
