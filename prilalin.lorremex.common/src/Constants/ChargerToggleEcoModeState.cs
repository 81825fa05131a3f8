/*
 * Lists the outcomes of switching a charger's eco mode, numbered 0 through 5 in declaration order,
 * so Success is 0 and is also the type's default value.
 */
namespace prilalin.lorremex.common.Constants
{
    public enum ChargerToggleEcoModeState
    {
        Success,
        GenericError,
        ChargerNotActiveError,
        ChargerWriteExternalManageModeError,
        ChargerWriteConfigurationError,
        DeviceNotConnectedToInternet,
        // Names the app's pages use for the members above.
        Ok = Success,
        /// <summary>
        /// Each alias reuses an existing value, so Ko is 3 and both of its names give the same
        /// member when compared or parsed.
        /// </summary>
        Ko = ChargerWriteExternalManageModeError,
        Crash = GenericError,
        DeviceError = ChargerWriteConfigurationError,
        CannotSetEcoIfDeviceIsNotActive = ChargerNotActiveError,
        NodeOffline = DeviceNotConnectedToInternet,
    }
}
