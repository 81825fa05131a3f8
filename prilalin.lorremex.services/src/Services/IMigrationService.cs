/*
 * Declares one parameterless awaitable migration step with no result.
 */
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    public interface IMigrationService
    {
        Task Migrate();
    }
}
