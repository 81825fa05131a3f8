/*
 * Reply holding the charger state, which stays null until something assigns it.
 */
namespace vellevo.Protocol;

using prilalin.lorremex.common.BleModel;

public class EvseStateResponse: BaseResponse
{
    public EVSEState? State { get; set; }
}
