/*
 * Holds the state and configuration of one charging station as settable properties, implementing
 * IEvse, and derives display values from them. EvseFirmware joins the two version strings,
 * ProductionDate reads a year from the first two characters of the serial number, and Product maps
 * the DeviceProfile code to a product, which ProductFamily then groups. The derived properties are
 * computed on each read, so they follow any later change to SerialNumber, DeviceProfile or the
 * version strings.
 */
using System;
using System.Collections.Generic;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Interfaces.Models;
using prilalin.lorremex.common.Extensions;

namespace prilalin.lorremex.common.Dtos
{
    public class EvseDto : IEvse
    {
        /// <summary>
        /// Id, SerialNumber, DeviceProfile, DeviceProfileId and EvseName are declared non-nullable
        /// but initialised with null!, so they stay null until assigned. ProductionDate and Product
        /// read two of them.
        /// </summary>
        public string Id { get; set; } = null!;

        public string SerialNumber { get; set; } = null!;

        /// <summary>
        /// the DeviceProfile, the hardware type
        /// </summary>
        public string DeviceProfile { get; set; } = null!;

        public string DeviceProfileId { get; set; } = null!;

        public string EvseName { get; set; } = null!;

        public bool Autostart { get; set; }
        public bool Photovoltaic { get; set; }
        public bool SupplyGrid3F { get; set; }
        public uint SupplyGridMaxPower { get; set; }

        public string SoftwareVersion { get; set; }
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// These are init-only: the package infos can be set in an object initializer but not
        /// changed afterwards.
        /// </summary>
        public OtaPackageInfoDto AssignedFirmwarePackage { get; init; }
        public OtaPackageInfoDto AssignedSoftwarePackage { get; init; }

        public uint SCCLimit { get; set; }

        public bool EVSEIsThreePhase { get; set; }

        public DateTime? Updated { get; set; }
        public IList<ScheduleDto> Schedules { get; set; }

        public bool WifiEnabled { get; set; }
        public string WifiSSID { get; set; }
        public bool Scheduling { get; set; }
        public bool IsOcppMode { get; set; }
        public string OcppServer { get; set; }
        public bool CanBeAutomaticallyUpdate { get; set; }
        public EVSEState LastStatus { get; set; }
        public EVSEOperationgMode OperationMode { get; set; }
        public bool IsMode2On { get; set; }
        public byte SlaveId { get; set; }
        public bool Active { get; set; }

        public AcPhaseLineId AcPhaseLineId1 { get; set; }
        public AcPhaseLineId AcPhaseLineId2 { get; set; }
        public AcPhaseLineId AcPhaseLineId3 { get; set; }

        public uint GridMaxCurrentL1 { get; set; }
        public uint GridMaxCurrentL2 { get; set; }
        public uint GridMaxCurrentL3 { get; set; }

        public DateTime? WarrantyExpiration { get; set; }
        public TimeSpan LastTime { get; set; }

        public int LastSupplyGridInstantCurrentL1 { get; set; }

        public int LastSupplyGridInstantCurrentL2 { get; set; }

        public int LastSupplyGridInstantCurrentL3 { get; set; }

        public bool EcoModeEnabled { get; set; }

        public bool ThreePhaseAutoSwitchOn { get; set; }

        public DryContactModes DryContact { get; set; }

        public bool SupplyGridCurrentExtendedRangeSensorOn { get; set; }

        public bool IsDynamicLoadManagementOn { get; set; }

        public uint? LocalMasterStaticAvailablePower { get; set; }

        public ConnectivityTypeForScenario ConnectivityTypeForScenario { get; set; }

        public EVSETypology EvseTypology { get; set; }

        public IList<SocketDto> Sockets { get; set; }

        public bool Arera { get; set; }

        public bool Dpm { get; set; }

        /// <summary>
        /// Empty when either version string is null or empty; otherwise the labels depend on
        /// IsLinux(). For example, SoftwareVersion "1.2" and FirmwareVersion "3.4" give
        /// "Software:1.2-Firmware:3.4" when it is true and "ESP:1.2-STM:3.4" when it is false.
        /// </summary>
        public string EvseFirmware =>
            string.IsNullOrEmpty(SoftwareVersion) || string.IsNullOrEmpty(FirmwareVersion)
                ? string.Empty
                : this.IsLinux()
                    ? $@"Software:{SoftwareVersion}-Firmware:{FirmwareVersion}"
                    : $@"ESP:{SoftwareVersion}-STM:{FirmwareVersion}";
        public string ProductionDate
        {
            get
            {
                // SerialNumber needs at least two characters, because Substring(0, 2) throws on a
                // shorter or null string. A prefix that is not an integer yields "na".
                if (!int.TryParse(SerialNumber.Substring(0, 2), out var year)) return "na";
                // InvariantCulture is read-only, so it is cloned before TwoDigitYearMax can be
                // changed.
                var culture = (System.Globalization.CultureInfo) System.Globalization.CultureInfo.InvariantCulture.Clone();
                // With the maximum at 2100, ToFourDigitYear maps 1 to 99 onto 2001 to 2099 and
                // maps 0 to 2100, so the prefix "23" gives "2023".
                culture.DateTimeFormat.Calendar.TwoDigitYearMax = 2100;
                return (System.Globalization.CultureInfo.ReadOnly(culture)).Calendar.ToFourDigitYear(year)
                        .ToString();
            }
        }

        /// <summary>
        /// Socket and tethered variants of the same line share one family, and an Unknown product
        /// falls to ProductFamilies.Unknown.
        /// </summary>
        public ProductFamilies ProductFamily =>
             Product switch
            {
                Products.PrilalinBoxC => ProductFamilies.PrilalinBoxC,
                Products.PrilalinBoxMax => ProductFamilies.PrilalinBoxMax,
                Products.PrilalinBoxShareTethered or Products.PrilalinBoxShareSocket => ProductFamilies.PrilalinBoxShare,
                Products.PrilalinBoxHomeTethered or Products.PrilalinBoxHomeSocket => ProductFamilies.PrilalinBoxHome,
                Products.PrilalinBoxChargy => ProductFamilies.PrilalinBoxChargy,
                Products.UrbanTethered or Products.UrbanSocket => ProductFamilies.Urban,
                _ => ProductFamilies.Unknown
            };
        /// <summary>
        /// Matches the DeviceProfile code exactly and case-sensitively; any other value, including
        /// null, yields Products.Unknown.
        /// </summary>
        public Products Product =>
            DeviceProfile switch
            {
                "DB07" => Products.PrilalinBoxC,
                "DM04" => Products.PrilalinBoxMax,
                "DS02" => Products.PrilalinBoxShareSocket,
                "DT02" => Products.PrilalinBoxShareTethered,
                "DS01" => Products.PrilalinBoxHomeSocket,
                "DT01" => Products.PrilalinBoxHomeTethered,
                "CH01" => Products.PrilalinBoxChargy,
                "US01" => Products.UrbanSocket,
                "UT01" => Products.UrbanTethered,
                _ => Products.Unknown
            };
        public string? Puk { get; set; }

        public string? WifiPassword { get; set; }

        public bool WizardIsInEditMode { get; set; }

        public bool WizardCompleted { get; set; }

        public bool ManualInsertWifiCredential { get; set; }

        public bool PendingUpdate { get; set; }
    }
}
