/*
 * Holds the schedules, network and wallboxes that a schedules page starts from. The private
 * constructor leaves the two factories as the only entry points, and all three properties are
 * get-only.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

/// <summary>
/// Create starts from an empty week; Edit passes the schedules already set.
/// </summary>
public class ChargingProgrammingSchedulesPageDto
{
    public IEnumerable<ScheduleDto> Schedules { get; }
    public NetworkDto NetworkDto { get; }
    public IEnumerable<IWallboxDto> Wallboxes { get; }

    private ChargingProgrammingSchedulesPageDto(IEnumerable<ScheduleDto> schedules, NetworkDto networkDto, IEnumerable<IWallboxDto> wallboxes)
    {
        Schedules = schedules;
        NetworkDto = networkDto;
        Wallboxes = wallboxes;
    }

    internal static ChargingProgrammingSchedulesPageDto Create(NetworkDto networkDto, IEnumerable<IWallboxDto> wallboxes)
    {
        // An empty sequence rather than null, so on this path Schedules can be enumerated without
        // a null check.
        return new ChargingProgrammingSchedulesPageDto(Enumerable.Empty<ScheduleDto>(), networkDto, wallboxes);
    }

    internal static ChargingProgrammingSchedulesPageDto Edit(IEnumerable<ScheduleDto> schedules, NetworkDto networkDto, IEnumerable<IWallboxDto> wallboxes)
    {
        return new ChargingProgrammingSchedulesPageDto(schedules, networkDto, wallboxes);
    }
}
