namespace prilalin.lorremex.Dto.OfflineEdit;

/// <summary>
/// Input of the blocking page: either a maintenance wait (no offline mode) or the upload of
/// offline edits of one kind.
/// </summary>
public class BlockingPageDto
{
    public bool IsMaintenance { get; }
    public OfflineOperatingMode? OfflineOperatingMode { get; }

    private BlockingPageDto(bool isMaintenance, OfflineOperatingMode? offlineOperatingMode)
    {
        IsMaintenance = isMaintenance;
        OfflineOperatingMode = offlineOperatingMode;
    }

    internal static BlockingPageDto CreateForMaintenanceMode()
    {
        return new BlockingPageDto(true, null);
    }

    internal static BlockingPageDto CreateForOfflineMode(OfflineOperatingMode offlineOperatingMode)
    {
        return new BlockingPageDto(false, offlineOperatingMode);
    }
}
