/*
 * Declares three awaitable update operations with no result and two awaitable boolean checks for
 * pending network and wallbox updates.
 */
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    public interface IOfflineEditService
    {
        Task UpdateTbFromLocalNetworks();

        Task UpdateTbFromLocalWallboxes();

        Task UpdateTbFromAllLocal();

        Task<bool> HasPendingNetworkUpdates();

        Task<bool> HasPendingWallboxesUpdates();
    }
}
