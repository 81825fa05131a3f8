/*
 * Sends a sync request carrying the client's hashes and returns the sync response.
 */
namespace prilalin.lorremex.services.Resources;

using ApiContracts;

public interface ISynchronizationApiResource
{
    Task<SyncResponseContract> Sync(SyncRequestContract syncRequestContract);
}
