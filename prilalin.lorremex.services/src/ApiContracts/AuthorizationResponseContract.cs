/*
 * Groups the remote command and remote configuration authorization details with the numeric id of
 * a session in one response.
 */
namespace prilalin.lorremex.services.ApiContracts
{
    public class AuthorizationResponseContract
    {
        #region Properties

        public RemoteCommandAuthorizationContract RemoteCommandAuthorization { get; set; }

        public RemoteConfigurationAuthorizationContract RemoteConfigurationAuthorization { get; set; }

        public long SessionId { get; set; }

        #endregion
    }
}
