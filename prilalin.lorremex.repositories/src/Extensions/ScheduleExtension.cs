using System.Text.Json;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.repositories.Extensions;

/// <summary>
/// Reads the schedule lists that the local tables keep as JSON.
/// </summary>
public static class ScheduleExtension
{
    private static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true };

    /// <summary>
    /// Adds the schedules read from the JSON to the list and returns it.
    /// </summary>
    public static List<ScheduleDto> GetSchedule(this List<ScheduleDto> schedules, string json)
    {
        schedules.AddRange(json.GetSchedule());
        return schedules;
    }

    /// <summary>
    /// An empty or "null" text gives an empty list.
    /// </summary>
    public static List<ScheduleDto> GetSchedule(this string json) =>
        string.IsNullOrWhiteSpace(json)
            ? new List<ScheduleDto>()
            : JsonSerializer.Deserialize<List<ScheduleDto>>(json, Options) ?? new List<ScheduleDto>();
}
