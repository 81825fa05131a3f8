namespace prilalin.lorremex.common.MessagesCenter;

/// <summary>
/// Network state changes sent to subscribers.
/// </summary>
public enum NetworkMessages
{
    NetworkConnectivityChanged,
    DownloadingStateChanged,
    ServerOffline,
    SyncCompleted,
    Connection = DownloadingStateChanged,
    ServerErrorNoConnection = ServerOffline,
}
