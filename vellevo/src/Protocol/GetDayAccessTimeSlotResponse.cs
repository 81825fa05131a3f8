/*
 * Reply listing the access time slot configurations returned for a day.
 */
using vellevo.Protocol;
using prilalin.lorremex.common.BleModel.Dtos;

namespace vellevo.Protocol;

public class GetDayAccessTimeSlotResponse :BaseResponse
{
	public List<DayAccessTimeSlotsConfigDto> DayAccessTimeSlotsConfigDtos { get; set; }
}
