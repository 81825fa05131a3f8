/*
 * Declares one parameterless awaitable upload operation with no result.
 */
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    public interface IMaintenanceUploadService
    {
        Task UploadAsync();
    }
}
