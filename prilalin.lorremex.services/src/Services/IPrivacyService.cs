using prilalin.lorremex.common.Constants;
using prilalin.lorremex.services.Services;
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    /// <summary>
    /// Contract for checking whether the privacy policy was accepted.
    /// </summary>
    public interface IPrivacyService
    {
        /// <summary>
        /// This method checks if the current/last logged user has accepted the privacy policy or not
        /// </summary>
        Task<bool> HasUserAcceptedThePrivacy();
    }
}
