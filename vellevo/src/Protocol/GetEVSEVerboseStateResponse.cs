/*
 * Detailed charger reply combining state, the reason charging is suspended and system errors, on
 * top of the shared status.
 */
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.BleModel.Dtos;

namespace vellevo.Protocol
{
	public class GetEVSEVerboseStateResponse : BaseResponse
	{
		public EVSEState State { get; set; }
		public EVSEChargeSuspReason ChargeSuspReason { get; set; }
		public EVSESystemErrors SystemError { get; set; }
	}
}
