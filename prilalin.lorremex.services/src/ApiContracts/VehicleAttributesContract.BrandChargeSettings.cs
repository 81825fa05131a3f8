/*
 * Vehicle attributes that IVehicleApiResource.CreateVehicle and UpdateVehicle send. The fields
 * match VehicleContract, minus its owner email and date fields.
 */
namespace prilalin.lorremex.services.ApiContracts;

using common.Dtos.Types;

public class VehicleAttributesContract
{
    public long Id { get; set; }
    public string Name { get; set; }
    public VehicleBrandDto Brand { get; set; }
    public decimal BatteryCapacity { get; set; }
    public ChargeSettingDto Onboard { get; set; }
    public ChargeSettingDto Fast { get; set; }
    public ChargeSettingDto Ultra { get; set; }
    public ChargeSettingDto Dc { get; set; }
    /// <summary>
    /// Null when no serial number is paired. FuelType can also be null.
    /// </summary>
    public uint? PairedSerialNumber { get; set; }

    // Used as bool in the local db 1 or 0
    public bool IsDefault { get; set; }
    public FuelType? FuelType { get; set; }
}
