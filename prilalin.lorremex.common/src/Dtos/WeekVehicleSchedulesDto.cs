/*
 * Keeps one charge setting per weekday, keyed by DayOfWeek, with all seven entries created up
 * front and each tagged with its Day. The indexer reads or replaces a day's entry.
 * ApplyToEveryDayOfWeek copies one day's time and percentage onto the others. ChargeSettings hands
 * out fresh copies, and IsValid checks that every day is filled in.
 */
using System;
using System.Collections.Generic;
using prilalin.lorremex.common.Extensions;

namespace prilalin.lorremex.common.Dtos;

public class WeekVehicleSchedulesDto
{
    private Dictionary<DayOfWeek, VehicleChargeSettingDto> SchedulesInWeek { get; set; } = new()
    {
        { DayOfWeek.Monday, new VehicleChargeSettingDto{Day = DayOfWeek.Monday} },
        { DayOfWeek.Tuesday, new VehicleChargeSettingDto{Day = DayOfWeek.Tuesday} },
        { DayOfWeek.Wednesday, new VehicleChargeSettingDto{Day = DayOfWeek.Wednesday} },
        { DayOfWeek.Thursday, new VehicleChargeSettingDto{Day = DayOfWeek.Thursday} },
        { DayOfWeek.Friday, new VehicleChargeSettingDto{Day = DayOfWeek.Friday} },
        { DayOfWeek.Saturday, new VehicleChargeSettingDto{Day = DayOfWeek.Saturday} },
        { DayOfWeek.Sunday, new VehicleChargeSettingDto{Day = DayOfWeek.Sunday} }
    };
    
    /// <summary>
    /// Setting stores the given object under the key, while ChargeSettings later reads Day from the
    /// object itself.
    /// </summary>
    public VehicleChargeSettingDto this[DayOfWeek dayOfWeek]
    {
        get => SchedulesInWeek[dayOfWeek];
        set => SchedulesInWeek[dayOfWeek] = value;
    }
    
    /// <summary>
    /// Copies only Percentage and Time from the selected day to the other six days and leaves each
    /// Day unchanged. Only the values' properties change, not the dictionary, so changing them
    /// during the loop is allowed.
    /// </summary>
    public void ApplyToEveryDayOfWeek(DayOfWeek selectedDay)
    {
        foreach (var schedule in SchedulesInWeek)
        {
            if (schedule.Key != selectedDay)
            {
                schedule.Value.Percentage = SchedulesInWeek[selectedDay].Percentage;
                schedule.Value.Time = SchedulesInWeek[selectedDay].Time;
            }
        }
    }

    /// <summary>
    /// Each entry is a new object built from Day, Time and Percentage, so edits to the list do not
    /// reach the stored week.
    /// </summary>
    public List<VehicleChargeSettingDto> ChargeSettings()
    {
        var result = new List<VehicleChargeSettingDto>();
        foreach (var schedule in SchedulesInWeek)
        {
            result.Add(new VehicleChargeSettingDto(schedule.Value.Day, schedule.Value.Time, schedule.Value.Percentage));
        }
        
        return result;
    }

    public bool IsValid()
    {
        // True only when no day has a null Time or a null Percentage.
        return !SchedulesInWeek.SafeAny(x => x.Value is { Time: null} or { Percentage: null});
    }
}
