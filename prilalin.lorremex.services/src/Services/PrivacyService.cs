/*
 * Decides whether the current user has accepted the privacy terms for the running app version. It
 * fetches every stored acceptance, keeps those whose Email equals the current user's email, and
 * checks whether one has an AppVersion equal to the version the app reports.
 */
using System.Linq;
using System.Threading.Tasks;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Models;

namespace prilalin.lorremex.services.Services
{
    public class PrivacyService : IPrivacyService
    {
        private readonly IPrivacyRepository _privacyRepository;
        private readonly IUserService _userService;
        private readonly IAppVersion _appVersion;

        public PrivacyService(IPrivacyRepository privacyRepository,
            IUserService userService,
            IAppVersion appVersion)
        {
            _privacyRepository = privacyRepository;
            _userService = userService;
            _appVersion = appVersion;
        }

        public async Task<bool> HasUserAcceptedThePrivacy()
        {
            var currentUser = await _userService.GetCurrentUserEmail();
            // All records are loaded and then filtered in memory, so a user who accepted only an
            // older app version gets false.
            var listAcceptedPrivacy =
                (await _privacyRepository.GetAllAsync()).Where(s => s.Email == currentUser).ToList();
            var appVersion = _appVersion.Version();
            //A user has accepted the privacy when i find in privacy list A email and VersionApp
            return listAcceptedPrivacy != null && listAcceptedPrivacy.Any(s => s.AppVersion == appVersion);
        }
    }
}
