/*
 * Reply carrying the OCPP state alongside the shared response status.
 */
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.BleModel.Dtos;

namespace vellevo.Protocol;

public class GetOCPPStateResponse : BaseResponse
{
	public OCPPStates OCPPState { get; set; }
}
