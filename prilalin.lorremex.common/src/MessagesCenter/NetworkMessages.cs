/*
 * Names three network events, valued 0 to 2 by declaration order; every later member is an alias
 * carrying one of those values.
 */
namespace prilalin.lorremex.common.MessagesCenter;

/// <summary>
/// Network state changes sent to subscribers.
/// </summary>
public enum NetworkMessages
{
    NetworkConnectivityChanged,
    DownloadingStateChanged,
    ServerOffline,
    SyncCompleted = DownloadingStateChanged,
    InternetStatus = NetworkConnectivityChanged,
    StateHasChanged = NetworkConnectivityChanged,
    DownloadStatus = DownloadingStateChanged,
    ServerIsOffline = ServerOffline,
    /// <summary>
    /// Connection equals 1, like DownloadingStateChanged, not 0.
    /// </summary>
    Connection = DownloadingStateChanged,
    ServerErrorNoConnection = ServerOffline,
}
