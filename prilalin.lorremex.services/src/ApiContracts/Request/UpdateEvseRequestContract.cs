/*
 * Collects the full set of EVSE settings for an update request, including per-socket updates in
 * Sockets. The bool and numeric settings are non-nullable, so any setting left unset arrives as
 * false or 0 rather than as absent. WarrantyExpiration, EcoModeEnabled, ThreePhaseAutoSwitchOn,
 * DryContact and IsDynamicLoadManagementOn are nullable instead.
 */
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.services.ApiContracts.Request;

public class UpdateEvseRequestContract
{
	public string SerialNumber { get; set; }
	public string EvseName { get; set; }

	public bool Autostart { get; set; }
	public bool Photovoltaic { get; set; }
	public bool SupplyGrid3F { get; set; }
	public int SupplyGridMaxPower { get; set; }
	public string ESP32 { get; set; }
	public string StmVersion { get; set; }
	/// <summary>
	/// A signed int here, while ChangeSccLimitRpcContract uses uint, so a negative value fits this
	/// field but not that one.
	/// </summary>
	public int SCCLimit { get; set; }
	public IEnumerable<ScheduleContract> Schedules { get; set; }
	public bool WifiEnabled { get; set; }
	public string WifiSSID { get; set; }
	public bool Scheduling { get; set; }
	public bool IsOcppMode { get; set; }
	public string OcppServer { get; set; }
	public bool CanBeAutomaticallyUpdate { get; set; }
	public EVSEOperationgMode OperationgMode { get; set; }
	public bool IsMode2On { get; set; }
	/// <summary>
	/// A byte, so SlaveId ranges from 0 to 255.
	/// </summary>
	public byte SlaveId { get; set; }
	public AcPhaseLineId AcPhaseLineId1 { get; set; }
	public AcPhaseLineId AcPhaseLineId2 { get; set; }
	public AcPhaseLineId AcPhaseLineId3 { get; set; }
	/// <summary>
	/// Unsigned, so the per-line grid currents cannot be negative.
	/// </summary>
	public uint GridMaxCurrentL1 { get; set; }
	public uint GridMaxCurrentL2 { get; set; }
	public uint GridMaxCurrentL3 { get; set; }
	public DateTime? WarrantyExpiration { get; set; }
	public bool? EcoModeEnabled { get; set; }
	public bool? ThreePhaseAutoSwitchOn { get; set; }
	public DryContactModes? DryContact { get; set; }
	public bool SupplyGridCurrentExtendedRangeSensorOn { get; set; }
	public bool? IsDynamicLoadManagementOn { get; set; }
	public ConnectivityTypeForScenario ConnectivityTypeForScenario { get; set; }
	public IEnumerable<UpdateSocketRequestContract> Sockets { get; set; }
	public bool Arera { get; set; }
	public bool Dpm { get; set; }
}
