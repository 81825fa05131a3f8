namespace prilalin.lorremex.services.Services;

using CustomEventArgs;

public enum DownloadTrigger
{
    Auth,
    Pairing,
    ConnectionRetrived,
    WbFwOnDemand,
    ObsoleteWbFw,
    // The full download App runs when the Internet returns; the blocking page waits for it.
    UserAccess = ConnectionRetrived,
    Download = ConnectionRetrived,
    // The firmware an OCPP provider needs, downloaded on demand from the OCPP configuration page.
    Ocpp = WbFwOnDemand,
    // Firmware downloaded on demand from the firmware list; the networks page refreshes after it.
    Ota = WbFwOnDemand,
}

public interface IDownloadService
{
    /// <summary>
    /// emailForCaching defaults to an empty string rather than null.
    /// </summary>
    Task DownloadAllAsync(DownloadTrigger trigger, string emailForCaching = "");
    Task DownloadOtaOnDemand(common.Dtos.DevicesUpdatesDto devicesUpdatesDto);

    public Task ForceDownloadOta(common.Responses.Ota ota, DownloadTrigger downloadTrigger);
    bool HasToNotifyDownloadFirmwares();
    void SetDownloadNotified();
    /// <summary>
    /// The event args carry the trigger, so handlers can tell which flow finished.
    /// </summary>
    event EventHandler<DownloadTriggerEventArgs> DownloadCompleted;
}
