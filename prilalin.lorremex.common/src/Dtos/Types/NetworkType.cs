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
    Steady = SteadyPower,
    PowerManagement = PowerManagementEnabled,
    MasterAndSlave = MasterSlave,
    // Names the pairing wizard and the layout pages use for the layouts above
    PowerManagementOn = PowerManagementEnabled,
    DynamicPower = PowerManagementEnabled,
    Manual = PowerManagementEnabled,
    BackupMasterSlave = MasterSlave,
    ProSafetyNetwork = MasterSlave,
    PowerSharing = MasterSlave,
    Standalone = SteadyPower,
    OCPP = ExternalMaster,
    NetworkConfiguration = NoWallbox,
    // Names the wallbox configuration pages use
    MASTER_SLAVE = MasterSlave,
    BY_CPO = ExternalMaster,
    EXTERNAL_MASTER = ExternalMaster,
    POWER_SHARING = SteadyPower,
    STEADY_POWER = SteadyPower,
    // Names the network pages use
    NoType = NoWallbox,
    Optimized = MasterSlave,
    Scalable = SteadyPower,
    Customized = PowerManagementEnabled,
    SmartMeter = PowerManagementEnabled,
    Master = MasterSlave,
    MasterSlaveV2 = MasterSlave,
    Balanced = SteadyPower,
    // Layouts with no counterpart above
    Type1 = 5,
    Scheduled = 6,
    NotFound = 7,
    LocalMaster = 8,
    Wallbox = SteadyPower,
    // Names the app's pages use for the members above.
    MASTER_AND_SLAVE = MasterSlave,
}
