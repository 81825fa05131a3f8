/*
 * Lists the reasons a command can be refused. No member has an explicit value, so each one is
 * numbered by its position from 0. Inserting or reordering members changes every later number that
 * a stored or serialized integer depends on.
 */
namespace prilalin.lorremex.services.ApiContracts;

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
    CurrentEcoModeAlreadyActive
}
