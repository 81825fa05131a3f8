using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.common.Extensions;

public static class NetworkDeviceStateExtensions
{
    /// <summary>
    /// A network device of the wallbox passes its check when it is up with no error; nothing
    /// passes before a check has run, or while no connection scenario is chosen.
    /// </summary>
    public static bool IsStateValidFor(this NetworkDeviceStateDto state, ConnectivityTypeForScenario scenario, NetworkDeviceId deviceId) =>
        state is not null
        && scenario != ConnectivityTypeForScenario.Unknown
        && string.Equals(state.State, "up", StringComparison.OrdinalIgnoreCase)
        && string.IsNullOrEmpty(state.Error);
}
