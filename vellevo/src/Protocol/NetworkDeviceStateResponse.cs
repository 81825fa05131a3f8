/*
 * Response that wraps a NetworkDeviceStateDto from the common BLE model.
 */
using prilalin.lorremex.common.BleModel.Dtos;

using static vellevo.VelleVoEncoder;

namespace vellevo.Protocol;

public class NetworkDeviceStateResponse : BaseResponse
{
    public NetworkDeviceStateDto NetworkDeviceStateDto { get; set; }
}
