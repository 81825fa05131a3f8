/*
 * Result codes for smart tariff requests. NoError is 0, so a default value reads as success. The
 * later members are numbered by their position.
 */
namespace prilalin.lorremex.services.ApiContracts;

public enum SmartTariffStatusResponseContract
{
    NoError,
    GenericError,
    ErrorDueToSessionExpired,
    ErrorDueToWallBoxLockedAndNotActive,
    ErrorDueToWallBoxNotActive,
    ErrorDueToNoVehicleConfigured,
    ErrorDueToNoVehicleChargeSettingsConfigured,
    ErrorDueToNoVehicleBatteryCapacityConfigured,
    ErrorDueToInvalidChargeSettings
}
