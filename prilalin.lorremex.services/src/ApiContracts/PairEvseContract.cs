/*
 * Carries a charger's pairing data: serial number, name, grid and phase limits, Wi-Fi, operating
 * mode, slave id, ESP32 and STM versions, and load management options.
 */
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.services.ApiContracts;

public class PairEvseContract
{
    #region Properties

    public string SerialNumber { get; set; }

    public string WallboxName { get; set; }

    public bool Arera { get; set; }

    public bool Autostart { get; set; }

    public bool Photovoltaic { get; set; }

    public bool SupplyGrid3F { get; set; }

    public uint SupplyGridMaxPower { get; set; }

    public bool Dpm { get; set; }

    public uint SCCLimit { get; set; }

    public bool EVSEIsThreePhase { get; set; }

    public bool WifiEnabled { get; set; }

    public string WifiSSID { get; set; }

    public EVSEOperationgMode OperationgMode { get; set; }

    public bool IsMode2On { get; set; }

    public byte SlaveId { get; set; }

    public AcPhaseLineId AcPhaseLineId1 { get; set; }

    public AcPhaseLineId AcPhaseLineId2 { get; set; }

    public AcPhaseLineId AcPhaseLineId3 { get; set; }

    public uint GridMaxCurrentL1 { get; set; }

    public uint GridMaxCurrentL2 { get; set; }

    public uint GridMaxCurrentL3 { get; set; }

    public string ESP32 { get; set; }

    public string StmVersion { get; set; }

    public bool SupplyGridCurrentExtendedRangeSensorOn { get; set; }

    /// <summary>
    /// Nullable here, while EvseContract holds a plain bool, so an absent value stays
    /// distinguishable from false.
    /// </summary>
    public bool? IsDynamicLoadManagementOn { get; set; }

    /// <summary>
    /// Nullable like its EvseContract counterpart, so a missing value stays distinct from zero.
    /// </summary>
    public uint? LocalMasterStaticAvailablePower { get; set; }

    public ConnectivityTypeForScenario ConnectivityTypeForScenario { get; set; }

    #endregion
}
