namespace prilalin.lorremex.common.Dtos.Types;

/// <summary>
/// NoWallbox is zero, the default for a network with no wallbox.
/// </summary>
public enum NetworkType
{
    NoWallbox = 0,
    SteadyPower,
    MasterSlave,
    PowerManagementEnabled,
    ExternalMaster,
    Dynamic = PowerManagementEnabled,
}
