/*
 * Remote status of a socket, as returned by ISocketApiResource.GetSocketRemoteInfo.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class SocketRemoteInfoContract
{
    /// <summary>
    /// Defaults to true, unlike the other flags. LastActivityUtc defaults to the UTC time at
    /// construction, so an unfilled instance looks associated and recently active.
    /// </summary>
    public bool IsAssociatedWithUser { get; set; } = true;
    public bool IsRegisteredToUserNetwork { get; set; }
    public DateTime LastActivityUtc { get; set; } = DateTime.UtcNow;
    public bool IsOnline { get; set; }
    public bool IsDemoMode { get; set; }
    public bool IsEvCharging { get; set; }
    public bool HasUnauthorizedAccessFault { get; set; }
}
