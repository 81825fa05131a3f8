/*
 * Contracts for a charging station as the app sees it. IEvse covers one wallbox with its settings,
 * status and setup-wizard flags, and ISocket covers the per-outlet readings of a multi-socket
 * unit. IUrban extends IWallboxDto with a socket list and accessors for the primary and secondary
 * sockets. IEvse declares several get-only members, such as product family and firmware text,
 * which implementers must supply themselves instead of accepting values from callers.
 */
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Types;

namespace prilalin.lorremex.common.Interfaces.Models;

public interface IEvse
{
    string Id { get; set; }
    string SerialNumber { get; set; }
    string DeviceProfile { get; set; }
    string DeviceProfileId { get; set; }
    string EvseName { get; set; }
    bool Autostart { get; set; }
    bool Photovoltaic { get; set; }
    bool SupplyGrid3F { get; set; }
    uint SupplyGridMaxPower { get; set; }
    string SoftwareVersion { get; set; }
    string FirmwareVersion { get; set; }
    uint SCCLimit { get; set; }
    /// <summary>
    /// Get-only here, while IWallboxAttributeDto lets callers set it.
    /// </summary>
    bool EVSEIsThreePhase { get; }
    /// <summary>
    /// Nullable here, unlike the non-null Updated in IWallboxAttributeDto.
    /// </summary>
    DateTime? Updated { get; set; }
    IList<ScheduleDto> Schedules { get; set; }
    bool WifiEnabled { get; set; }
    string WifiSSID { get; set; }
    bool Scheduling { get; set; }
    bool IsOcppMode { get; set; }
    string OcppServer { get; set; }
    bool CanBeAutomaticallyUpdate { get; set; }
    EVSEState LastStatus { get; set; }
    EVSEOperationgMode OperationMode { get; set; }
    bool IsMode2On { get; set; }
    byte SlaveId { get; set; }
    bool Active { get; set; }
    AcPhaseLineId AcPhaseLineId1 { get; set; }
    AcPhaseLineId AcPhaseLineId2 { get; set; }
    AcPhaseLineId AcPhaseLineId3 { get; set; }
    uint GridMaxCurrentL1 { get; set; }
    uint GridMaxCurrentL2 { get; set; }
    uint GridMaxCurrentL3 { get; set; }
    DateTime? WarrantyExpiration { get; set; }
    TimeSpan LastTime { get; set; }
    int LastSupplyGridInstantCurrentL1 { get; set; }
    int LastSupplyGridInstantCurrentL2 { get; set; }
    int LastSupplyGridInstantCurrentL3 { get; set; }
    bool EcoModeEnabled { get; set; }
    bool ThreePhaseAutoSwitchOn { get; set; }
    DryContactModes DryContact { get; set; }
    bool SupplyGridCurrentExtendedRangeSensorOn { get; set; }
    bool IsDynamicLoadManagementOn { get; set; }
    /// <summary>
    /// Nullable, whereas IWallboxAttributeDto uses a plain uint for the same name.
    /// </summary>
    uint? LocalMasterStaticAvailablePower { get; set; }
    ConnectivityTypeForScenario ConnectivityTypeForScenario { get; set; }
    EVSETypology EvseTypology { get; set; }
    /// <summary>
    /// Holds SocketDto objects, not the ISocket contract that IUrban uses.
    /// </summary>
    IList<SocketDto> Sockets { get; set; }
    bool Arera { get; set; }
    bool Dpm { get; set; }
    ProductFamilies ProductFamily { get; }
    Products Product { get; }
    bool PendingUpdate { get; set; }
    string Puk { get; set; }
    /// <summary>
    /// The explicit public adds nothing, because interface members are public by default.
    /// </summary>
    public string WifiPassword { get; set; }
    bool WizardIsInEditMode { get; set; }
    bool WizardCompleted { get; set; }
    public bool ManualInsertWifiCredential { get; set; }
    string EvseFirmware { get; }
    string ProductionDate { get; }
}

/// <summary>
/// Per-socket state: identity, last-session figures, per-phase charging currents, and the latest
/// suspension reason and system error.
/// </summary>
public interface ISocket
{
    string                  Id                              { get; set; }
    string                  SerialNumber                    { get; set; }
    string                  DeviceToken                     { get; set; }
    bool                    EVSEIsThreePhase                { get; set; }
    int                     LastEnergy                      { get; set; }
    string                  OcppId                          { get; set; }
    TimeSpan                LastTime                        { get; set; }
    decimal                 LastPower                       { get; set; }
    string                  LastUId                         { get; set; }
    /// <summary>
    /// The last session is kept in two fields: a timestamp and a numeric id.
    /// </summary>
    DateTime                LastSessionIdDateTime           { get; set; }
    long                    LastSessionId                   { get; set; }
    EVSEState               LastStatus                      { get; set; }
    EVSEOperationgMode      OperationMode                   { get; set; }
    /// <summary>
    /// Charging currents are unsigned, while the grid instant currents in IEvse are signed ints.
    /// </summary>
    uint                    LastChargingCurrentInstantL1    { get; set; }
    uint                    LastChargingCurrentInstantL2    { get; set; }
    uint                    LastChargingCurrentInstantL3    { get; set; }
    EVSEChargeSuspReason    LastEVSESuspensionReason        { get; set; }
    EVSESystemErrors        LastEVSESystemError             { get; set; }
    long                    EcoChargeManuallyPaused         { get; set; }
    /// <summary>
    /// Marks this socket's role, and IUrban exposes the two roles directly through PrimarySocket
    /// and SecondarySocket.
    /// </summary>
    bool                    IsPrimary                       { get; set; }
}

/// <summary>
/// Exposes its sockets as ISocket through a list and through two direct accessors, both of which
/// are get-only.
/// </summary>
public interface IUrban : IWallboxDto
{
    IList<ISocket> Sockets { get; set; }
    ISocket PrimarySocket { get; }
    ISocket SecondarySocket { get; }
}
