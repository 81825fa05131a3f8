using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    /// <summary>
    /// Defines the client api server configuration 
    /// </summary>
    public interface IServerConfigurationService
    {
        /// <summary>
        /// Checks if there is access to the internet documents associated with URL of the API Cloud
        /// </summary>
        /// <returns>true if has connection to the server, otherwise false</returns>
        Task<bool> IsOnline();
    }
}
