/*
 * Upload requests pass straight to the injected maintenance service, with no logic of their own
 * added here.
 */
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    public class MaintenanceUploadService : IMaintenanceUploadService
    {
        private readonly IMaintenanceService _maintenanceService;

        public MaintenanceUploadService(IMaintenanceService maintenanceService)
        {
            _maintenanceService = maintenanceService;
        }

        /// <summary>
        /// The service's task is returned without awaiting, so callers see its completion and any
        /// fault it carries directly.
        /// </summary>
        public Task UploadAsync() => _maintenanceService.UpdateRemoteAllLocaleMaintenancesAsync();
    }
}
