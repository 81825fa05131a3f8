/*
 * Names two sync events, valued 0 and 1; the rest are aliases, so ShowRemindFwPopup equals
 * UpdatesAvailable.
 */
namespace prilalin.lorremex.common.MessagesCenter;

/// <summary>
/// Sync progress notifications.
/// </summary>
public enum SyncMessages
{
    SyncingStateChanged,
    UpdatesAvailable,
    ShowRemindFwPopup = UpdatesAvailable,
    IncomingDownloadRequest = UpdatesAvailable,
    SyncRequestStatus = SyncingStateChanged,
}
