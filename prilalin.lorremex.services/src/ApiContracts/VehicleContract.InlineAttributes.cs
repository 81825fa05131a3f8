/*
 * Vehicle as returned by IUserApiResource.GetVehicleByEmail and by IVehicleApiResource. It repeats
 * the fields of VehicleAttributesContract and adds the owner email plus creation and modification
 * dates. A field added to one class must be added to the other by hand.
 */
namespace prilalin.lorremex.services.ApiContracts;

using System;
using common.Dtos.Types;

public class VehicleContract
{
    public long Id { get; set; }
    public string Name { get; set; }
    public VehicleBrandDto Brand { get; set; }
    public decimal BatteryCapacity { get; set; }
    public ChargeSettingDto Onboard { get; set; }
    public ChargeSettingDto Fast { get; set; }
    public ChargeSettingDto Ultra { get; set; }
    public ChargeSettingDto Dc { get; set; }
    public uint? PairedSerialNumber { get; set; }

    // Used as bool in the local db 1 or 0
    public bool IsDefault { get; set; }
    public FuelType? FuelType { get; set; }
    public string UserEmail { get; set; }
    public DateTime CreationDate { get; set; }
    public DateTime LastModifiedDate { get; set; }
}
