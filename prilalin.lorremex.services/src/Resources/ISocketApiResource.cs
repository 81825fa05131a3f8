/*
 * Socket status, starting a smart tariff session, and command authorizations, each looked up by
 * socket serial number.
 */
namespace prilalin.lorremex.services.Resources;

using ApiContracts;

public interface ISocketApiResource
{
    /// <summary>
    /// Nested in the interface, so callers write
    /// ISocketApiResource.SocketCommandsCompatibilityCheckMode. None is 0.
    /// </summary>
    public enum SocketCommandsCompatibilityCheckMode { None, RPC, BLE }
    /// <summary>
    /// Both include flags default to true.
    /// </summary>
    Task<SocketRemoteInfoContract> GetSocketRemoteInfo(string socketSerialNumber, bool includeEcoInfo = true, bool includeNextSchedule = true);
    Task StartSmartTariffSession(string socketSerialNumber, SmartTariffSessionRequestContract contract);
    Task<SocketCommandAuthorizationsContract> GetSocketCommandAuthorizations(string serialNumber, SocketCommandsCompatibilityCheckMode checkMode);
}
