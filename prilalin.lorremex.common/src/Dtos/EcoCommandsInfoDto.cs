/*
 * Describes one eco command: whether it can be activated, whether it is active, why it is blocked,
 * and a smart-tariff battery status. EcoCommandsDto holds one of these per command and reads
 * CanActivate, Activated and CommandPreventingReason.
 */
using prilalin.lorremex.common.Dtos.Types;

namespace prilalin.lorremex.common.Dtos
{
    public class EcoCommandsInfoDto
    {
        public bool CanActivate { get; set; }
        public bool Activated { get; set; }
        /// <summary>
        /// This is nullable, so a command without a reason compares unequal to every member in
        /// EcoCommandsDto's checks.
        /// </summary>
        public EnumCommandPreventingReason? CommandPreventingReason { get; set; }
        public SmartTariffStatusResponseContract? SmartTariffBatteryStatus { get; set; }
        /// <summary>
        /// The last six members reuse the values of earlier members, so MissingFirmware ==
        /// ObsoleteFirmware is true, and the two names cannot both appear as case labels in one
        /// switch.
        /// </summary>
        public enum EnumCommandPreventingReason
        {
            OcppDevice,
            ObsoleteFirmware,
            SessionNotOwnedByUser,
            NotPausedSession,
            OutsideOfEcoScheduledChargingTimeSlot,
            DeviceInSmartTariff,
            DeviceInAutostart,
            SessionAlreadyStarted,
            BaseMemberCannotStartCommandOutsideOfScheduledAutostartTimeSlot,
            SessionPaused,
            UserNoAdmin,
            DeviceNotInStandBy,
            DeviceOffline,
            UserNotFound,
            NetworkWithWrongEcoConfig,
            DeviceAlreadyInEcoMode,
            DeviceNotInEcoMode,
            UnsupportedParameter,
            WrongDeviceProfile,
            SccLimitOutsidePowerRange,
            SccLimitOutsideCurrentRangeForChargy2,
            SccLimitOutsideCurrentRangeForChargy3,
            WrongNetworkLayout,
            CurrentEcoModeAlreadyActive,
            SelfConsumptionNotAvailableWithoutPhotovoltaic,
            // Names the app's pages use for the members above.
            MissingFirmware = ObsoleteFirmware,
            CommandUnsupported = UnsupportedParameter,
            WallboxInImmutableState = SessionAlreadyStarted,
            WallBoxOffline = DeviceOffline,
            MissingSmartTariffCombination = NetworkWithWrongEcoConfig,
            CannotBeManaged = WrongNetworkLayout,
        }
    }
}
