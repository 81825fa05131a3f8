/*
 * Disconnects from the server synchronously and reports whether it is disconnected.
 */
namespace prilalin.lorremex.services.Services;

public interface IConnectionService
{
    void DisconnectFromServer();
    bool IsDisconnected();
}
