/*
 * Holds a vehicle's name, kWh and weekly charge settings as observable properties, and can copy
 * itself so an edited copy doesn't change the source. VehicleChargeSettingDto pairs a weekday with
 * an optional time and target percentage.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace prilalin.lorremex.common.Dtos;

public partial class VehicleAttributesDto : ObservableObject
{
    [ObservableProperty] string name;
    [ObservableProperty] long kwh;
    [ObservableProperty] List<VehicleChargeSettingDto> vehicleChargeSettings;

    /// <summary>
    /// Gives the copy its own list of cloned settings.
    /// </summary>
    public VehicleAttributesDto CreateDeepCopy()
    {
        var copy = (VehicleAttributesDto)MemberwiseClone();
        // MemberwiseClone leaves the copy pointing at the original's list; clearing it first means
        // a null source yields null, never a shared list.
        copy.VehicleChargeSettings = null;
        if (VehicleChargeSettings != null)
        {
            // For two settings in the source, the copy gets a new list of two separately cloned
            // items.
            copy.VehicleChargeSettings = new();
            foreach (var item in VehicleChargeSettings)
            {
                copy.VehicleChargeSettings.Add(item.CreateDeepCopy());
            }
        }

        return copy;
    }
}

public partial class VehicleChargeSettingDto : ObservableObject
{
    public VehicleChargeSettingDto()
    {
    }

    public VehicleChargeSettingDto(DayOfWeek day, TimeSpan? time, long? percentage)
    {
        Day = day;
        Time = time;
        Percentage = percentage;
    }

    [ObservableProperty] DayOfWeek day;
    [ObservableProperty] TimeSpan? time;
    [ObservableProperty] long? percentage;

    /// <summary>
    /// A memberwise clone is enough here because every field is a value type.
    /// </summary>
    public VehicleChargeSettingDto CreateDeepCopy()
    {
        var copy = (VehicleChargeSettingDto) MemberwiseClone();
        return copy;
    }
}
