/*
 * Flags for which settings may be changed remotely: SCC limit, scheduling and autostart, plus the
 * nested eco authorization, which carries its own autostart flag.
 */
namespace prilalin.lorremex.services.ApiContracts
{
    public class RemoteConfigurationAuthorizationContract
    {
        #region Properties

        public bool ChangeSccLimitAuthorization { get; set; }

        public bool ChangeSchedulingAuthorization { get; set; }

        public bool ChangeAutostartAuthorization { get; set; }

        public EcoAuthorizationContract EcoAuthorization { get; set; }

        #endregion
    }
}
