namespace prilalin.lorremex.services.ApiContracts
{
    /// <summary>
    /// Eco permissions are layered: supported by the firmware, then available to customize, then
    /// visible in the app.
    /// </summary>
    public class EcoAuthorizationContract
    {
        public bool ChangeAutostartAuthorization { get; set; }

        /// <summary>
        /// Indicates if the eco is supported by the firmware
        /// </summary>
        public bool EcoIsSupported { get; set; }

        /// <summary>
        /// Indicates if the eco can be customized
        /// </summary>
        public bool EcoIsAvailable { get; set; }

        /// <summary>
        /// Indicates if the eco is visible and usable
        /// </summary>
        public bool EcoIsVisible { get; set; }

        /// <summary>
        /// Indicates if the network level eco is enabled
        /// </summary>
        public bool NetworkEcoIsEnabled { get; set; }

        /// <summary>
        /// Store the current smart tariff battery status
        /// </summary>
        public SmartTariffStatusResponseContract SmartTariffBatteryStatus { get; set; }
    }
}
