/*
 * Numbers for wallbox commands and writable parameters, where many app-facing names are aliases
 * that share one underlying value. Aliases compare equal, so a switch can list only one case label
 * per value, and Enum.ToString on a shared value may print any of its names.
 */
namespace prilalin.lorremex.common.Dtos;

public enum DeviceCommand
{
    /// <summary>
    /// -1 marks no command, which leaves 0 for GetVerboseEvse.
    /// </summary>
    None = -1,
    GetVerboseEvse = 0,
    Pause = 1,
    Play = 2,
    SetSccLimit = 3,
    SetAutostart = 4,
    SetScheduling = 5,
    Start = 6,
    SetSelfConsumptionModeConfig = 7,
    ChangeEVSEOperatingMode = 8,
    SetDynamicMModeConfig = 9,
    SetLocalMasterStaticAvailablePowerHandler = 10,
    Ocpp = 11,
    /// <summary>
    /// 500 stands apart from the 0 to 16 range.
    /// </summary>
    WriteParameters = 500,
    // Names the app uses for the commands above
    NA = None,
    ChargeStop = Pause,
    CarCharge = Play,
    SccCurrentLimit = SetSccLimit,
    DeviceSetAutostart = SetAutostart,
    DeviceSetScheduledStart = SetScheduling,
    ChargeStart = Start,
    /// <summary>
    /// Explicit 12 continues after Ocpp, though it is listed among the aliases.
    /// </summary>
    DisableFwOTA = 12,
    DisableOTA = 13,
    SetISetModeConfigUrban = SetDynamicMModeConfig,
    // Names the app's pages use for the members above.
    StartCharging = CarCharge,
    StopCharge = Pause,
    PlayCharge = Play,
    Autostart = SetAutostart,
    /// <summary>
    /// PostWifiConfiguration, OpenEvse and CloseEvse all equal 4, the same number as SetAutostart.
    /// </summary>
    PostWifiConfiguration = SetAutostart,
    OpenEvse = SetAutostart,
    CloseEvse = SetAutostart,
    Scheduling = SetScheduling,
    PostChargingAccessTimeSlots = SetScheduling,
    SccLimit = SetSccLimit,
    SetNetworkConfiguration = SetSccLimit,
    SetLocalMasterStaticAvailablePower = SetLocalMasterStaticAvailablePowerHandler,
    RestartDeviceApp = 14,
    SetLpMode = 15,
    SetPwmMode = 16,
}

/// <summary>
/// Members without initializers count up from 0, so Therm2 is 7 and SleepMode resumes at 8.
/// </summary>
public enum DeviceParameter
{
    ThreePhaseAutoSwitchOn,
    SupplyGridCurrentExtendedRangeSensorOn,
    ExternallyManagedMode,
    IEC61851Mode2On,
    DryContactConfig,
    MaxRechargePower,
    SupplyThreephaseGridMaxPower,
    Therm2,
    // Names the BLE layer uses for the parameters above.
    OtaPsEnable12 = ThreePhaseAutoSwitchOn,
    OtaPsEnable34 = SupplyGridCurrentExtendedRangeSensorOn,
    DryContact = DryContactConfig,
    ExternalChargingCurrent = MaxRechargePower,
    // Names the app's pages use.
    ThreePhaseAutoSwitch = ThreePhaseAutoSwitchOn,
    DryContactMode = DryContactConfig,
    DryContactType = DryContactConfig,
    GridCurrentRangeSelection = SupplyGridCurrentExtendedRangeSensorOn,
    SleepMode = 8,
    PM02T100 = 9,
    HelixSwitch = 10,
}
