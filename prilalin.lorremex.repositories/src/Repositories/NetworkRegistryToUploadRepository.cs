/*
 * Removes in one delete every queued offline network registry row that carries a given network
 * Uid; everything else comes from the shared repository.
 */
using prilalin.lorremex.repositories.Models.OfflineEditModels;

namespace prilalin.lorremex.repositories;

public interface INetworkRegistryToUploadRepository : IRepository<NetworkRegistryToUpload>
{
    Task DeleteAllLocalRecordsByUid(string networkUid);
}

public class NetworkRegistryToUploadRepository : BaseRepository<NetworkRegistryToUpload>, INetworkRegistryToUploadRepository
{
    public Task DeleteAllLocalRecordsByUid(string networkUid) =>
        DeleteWhereAsync("\"Uid\" = ?", networkUid);
}
