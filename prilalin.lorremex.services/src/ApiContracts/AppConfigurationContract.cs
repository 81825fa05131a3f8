/*
 * Carries the app version string together with the popup information to show to users.
 */
namespace prilalin.lorremex.services.ApiContracts
{
    public class AppConfigurationContract
    {
        #region Properties

        public string AppVersion { get; set; }

        public PopupInfoContract PopupInfo { get; set; }

        #endregion
    }
}
