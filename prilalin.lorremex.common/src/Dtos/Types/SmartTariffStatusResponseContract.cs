/*
 * Result codes for smart-tariff status: 0 means no error, 1 is a generic failure, and 2 to 8 each
 * name a specific failed precondition.
 */
namespace prilalin.lorremex.common.Dtos.Types;

public enum SmartTariffStatusResponseContract
{
    NoError = 0,
    GenericError = 1,
    ErrorDueToSessionExpired = 2,
    ErrorDueToWallBoxLockedAndNotActive = 3,
    ErrorDueToWallBoxNotActive = 4,
    ErrorDueToNoVehicleConfigured = 5,
    ErrorDueToNoVehicleChargeSettingsConfigured = 6,
    ErrorDueToNoVehicleBatteryCapacityConfigured = 7,
    ErrorDueToInvalidChargeSettings = 8
}
