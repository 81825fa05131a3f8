/*
 * Builds the lists of wallbox parameters to read and the typed values to write, using firmware
 * compatibility checks to decide which optional ones to include. With no settings, reads combine a
 * fixed standard list with non-standard names that pass CanWbManageParameter, and writes combine
 * standard values, compatibility-gated values and Wi-Fi values taken from the wallbox DTO. With a
 * ParametersSettings value, only the items for that one setting are produced. Non-standard names
 * go through _mapperDic to the DeviceParameter the compatibility service checks, and each check is
 * awaited in turn.
 */
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.Services;
using vellevo;
using vellevo.Protocol;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static vellevo.VelleVoEncoder;
using static vellevo.Protocol.GetParametersResponse;

namespace prilalin.lorremex.BLE
{
    /// <summary>
    /// Holds no state besides the injected compatibility service and the fixed name map, so calls
    /// do not depend on each other.
    /// </summary>
    public class BleParametersService : IBleParametersService
    {
        /// <summary>
        /// Answers, per OtaDto version pair, whether the wallbox can manage a given
        /// DeviceParameter; every optional parameter goes through it.
        /// </summary>
        private readonly IWallboxCommandsCompatibilityService _wallboxCommandsCompatibilityService;

        /// <summary>
        /// Translates ParameterName values to the DeviceParameter keys the compatibility service
        /// expects. Any name looked up here must be a key, or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<ParameterName, DeviceParameter> _mapperDic =
            new()
            {
                { ParameterName.CableLck12, DeviceParameter.OtaPsEnable12 },
                { ParameterName.CableLck34, DeviceParameter.OtaPsEnable34 },
                { ParameterName.EmsTherm2, DeviceParameter.Therm2 },
                { ParameterName.DryContact, DeviceParameter.DryContact },
                { ParameterName.ExternalChargingCurrent, DeviceParameter.ExternalChargingCurrent }
            };

        public BleParametersService(IWallboxCommandsCompatibilityService wallboxCommandsCompatibilityService)
        {
            _wallboxCommandsCompatibilityService = wallboxCommandsCompatibilityService;
        }

        /// <summary>
        /// Returns the names to read. With no settings the result is the standard list followed by
        /// the non-standard names that pass the compatibility check, in list order.
        /// </summary>
        public async Task<IEnumerable<ParameterName>> GetMassiveReadableParameters(OtaDto dto, bool isUrban,
            ParametersSettings? settings = null)
        {
            IEnumerable<ParameterName> readableParameters;

            // A null settings means a full read rather than a read for one setting.
            if (!settings.HasValue)
            {
                var returningParameters = GetStandardReadableParameters(isUrban);

                // Checks run one at a time, so a non-urban wallbox makes two awaited calls
                // (DryContact, ExternalChargingCurrent) and an urban one makes one.
                foreach (var parameter in GetNotStandardReadableParameters(isUrban))
                {
                    var deviceParameter = _mapperDic[parameter];

                    if (await _wallboxCommandsCompatibilityService.CanWbManageParameter(dto, deviceParameter))
                        returningParameters.Add(parameter);
                }

                readableParameters = returningParameters;
            }
            else
            {
                // MaxRechargePower is the only setting handled for reads; any other value throws
                // ArgumentOutOfRangeException.
                switch (settings.Value)
                {
                    case ParametersSettings.MaxRechargePower:
                        readableParameters = await GetMaxRechargePowerParameter(dto);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(settings), settings, null);
                }
            }

            return readableParameters;
        }

        /// <summary>
        /// Yields a one-item list with MaxExternalChargingCurrent, or throws when the versions
        /// cannot handle it.
        /// </summary>
        private async Task<List<ParameterName>> GetMaxRechargePowerParameter(OtaDto dto)
        {
            var deviceParameter = _mapperDic[ParameterName.MaxExternalChargingCurrent];

            var canWbManageMaxCurrent =
                await _wallboxCommandsCompatibilityService.CanWbManageParameter(dto, deviceParameter);

            // The message names both the ESP and STM versions so the caller can report which
            // firmware refused the parameter.
            if (!canWbManageMaxCurrent)
                throw new InvalidOperationException(
                    $"Parameter {ParameterName.MaxExternalChargingCurrent} is not supported by sw {dto.VersionEsp} and fw {dto.VersionStm}");

            return new List<ParameterName> { ParameterName.MaxExternalChargingCurrent };
        }

        /// <summary>
        /// Returns typed items to write. With no settings, order is standard items, then
        /// compatibility-gated items, then Wi-Fi items; a setting returns only its own items.
        /// </summary>
        public async Task<ParameterItem[]> GetMassiveWritableParameters(IWallboxDto dto,
            ParametersSettings? settings = null)
        {
            ParameterItem[] writableParameters;

            if (!settings.HasValue)
            {
                var parameters = GetStandardWritableParameters(dto);

                // Awaited before the Wi-Fi items are appended, so gated items always precede them.
                parameters.AddRange(await GetNotStandardWritableParameters(dto));
                parameters.AddRange(GetWifiParameters(dto));

                return parameters.ToArray();
            }

            switch (settings.Value)
            {
                case ParametersSettings.Scenario:
                    // The scenario string is chosen only from the DTO's
                    // ConnectivityTypeForScenario.
                    writableParameters = GetWallboxScenarioParameter(dto.WallboxAttribute.ConnectivityTypeForScenario);
                    break;

                case ParametersSettings.WiFi:
                    writableParameters = GetWifiParameters(dto).ToArray();
                    break;

                case ParametersSettings.MaxRechargePower:
                    // The OtaDto from the wallbox supplies the versions checked before the power
                    // value is returned.
                    writableParameters = await GetMaxCharingPowerParameter(dto.GetOtaDto(), dto.WallboxAttribute.MaxRechargePower);
                    break;

                default:
                    // Unlike the read path, an unhandled setting here throws
                    // InvalidOperationException with no message.
                    throw new InvalidOperationException();
            }

            return writableParameters;
        }

        /// <summary>
        /// Always includes the twenty listed names in this order; ThingsBoardToken is appended last
        /// only for non-urban wallboxes.
        /// </summary>
        private static List<ParameterName> GetStandardReadableParameters(bool isUrban)
        {
            var result = new List<ParameterName>
            {
                ParameterName.CommandBySerial,
                ParameterName.AutoStart,
                ParameterName.Scheduling,
                ParameterName.WifiActive,
                ParameterName.WifiSsid,
                ParameterName.Therm2,
                ParameterName.WifiPassword,
                ParameterName.OtaPsEnable12,
                ParameterName.OtaPsEnable34,
                ParameterName.EnergyManagement,
                ParameterName.AutoUpdate,
                ParameterName.OperationMode,
                ParameterName.AreraEnabled,
                ParameterName.EVSEIsThreePhase,
                ParameterName.Timestamp,
                ParameterName.OcppMode,
                ParameterName.OcppServer,
                ParameterName.OcppId,
                ParameterName.InstallationMaxCurr,
                ParameterName.OnMode2
            };

            if (!isUrban)
                result.Add(ParameterName.ThingsBoardToken);

            return result;
        }

        /// <summary>
        /// DryContact is always a candidate; ExternalChargingCurrent is added only when not urban.
        /// Both are then filtered by the caller.
        /// </summary>
        private static List<ParameterName> GetNotStandardReadableParameters(bool isUrban)
        {
            var result = new List<ParameterName>
            {
                ParameterName.DryContact
            };

            if (!isUrban)
                result.Add(ParameterName.ExternalChargingCurrent);

            return result;
        }

        /// <summary>
        /// Gets the max charging power parameter. Throws <see cref="InvalidOperationException"/> if the wallbox cannot manage the parameter.
        /// </summary>
        /// <param name="otaDto">Fw and sw current versions</param>
        /// <param name="maxChargingPower">Power in Kw to set</param>
        private async Task<ParameterItem[]> GetMaxCharingPowerParameter(OtaDto otaDto, int? maxChargingPower)
        {
            var deviceParameter = _mapperDic[ParameterName.MaxExternalChargingCurrent];

            var canWbManageMaxCurrent =
                await _wallboxCommandsCompatibilityService.CanWbManageParameter(otaDto, deviceParameter);

            if (!canWbManageMaxCurrent)
                throw new InvalidOperationException(
                    $"Wallbox cannot manage parameter {nameof(ParameterName.MaxExternalChargingCurrent)} with fw version {otaDto.VersionStm}, {otaDto.VersionEsp}");

            // The value is sent as U32, the type ReadParameters reads it as. A null power is passed
            // through as null Data.
            return new[]
            {
                new ParameterItem
                {
                    Parameter = ParameterName.MaxExternalChargingCurrent,
                    Type = VariantTypes.U32,
                    Data = (uint?)maxChargingPower
                }
            };
        }

        /// <summary>
        /// Produces a single String item. A value not matched by the switch leaves Data null.
        /// </summary>
        private static ParameterItem[] GetWallboxScenarioParameter(ConnectivityTypeForScenario wallboxScenario)
        {
            string scenarioParameterValue = null;

            switch (wallboxScenario)
            {
                // IP_LOCALE and PPPO produce the same string; only IP_OUT produces the other one.
                case ConnectivityTypeForScenario.IP_OUT:
                    scenarioParameterValue = "bridge lan1+lan2, dchp - lan3 static 10.0.0.2";
                    break;

                case ConnectivityTypeForScenario.IP_LOCALE:
                    scenarioParameterValue = "subnet lan1+lan2, dhcp - lan3 static 10.0.1.1";
                    break;

                case ConnectivityTypeForScenario.PPPO:
                    scenarioParameterValue = "subnet lan1+lan2, dhcp - lan3 static 10.0.1.1";
                    break;
            }

            return new[]
            {
                new ParameterItem
                {
                    Parameter = ParameterName.WallboxScenario,
                    Type = VariantTypes.String,
                    Data = scenarioParameterValue
                },
            };
        }

        /// <summary>
        /// Always emits WifiActive and WifiSsid; WifiPassword is added or left out by the rules
        /// below.
        /// </summary>
        private static List<ParameterItem> GetWifiParameters(IWallboxDto wb)
        {
            var isWifiActive = wb.WallboxAttribute.WifiEnabled;
            // Null password and SSID become empty strings so later checks and the written data
            // never carry null.
            var tmpPass = wb.WifiPassword ?? string.Empty;
            var wifiSSID = wb.WallboxAttribute.WifiSSID ?? string.Empty;

            // When Wi-Fi is off, SSID and password are blanked, so an empty password item is
            // written with WifiActive false.
            if (!isWifiActive)
            {
                wifiSSID = string.Empty;
                tmpPass = string.Empty;
            }

            var parameters = new List<ParameterItem>
                {
                    new() { Parameter = ParameterName.WifiActive, Type = VariantTypes.Boolean, Data = isWifiActive },
                    new() { Parameter = ParameterName.WifiSsid, Type = VariantTypes.String, Data = wifiSSID }
                };

            // Wi-Fi on with a blank or whitespace password: only two items are returned and no
            // WifiPassword item is sent.
            if (isWifiActive && string.IsNullOrWhiteSpace(tmpPass))
                return parameters;

            // The "***EMPTY***" marker is turned into an empty string, so an explicitly empty
            // password can still be written while Wi-Fi is on.
            tmpPass = tmpPass == "***EMPTY***" ? string.Empty : tmpPass;

            parameters.Add(new ParameterItem
            { Parameter = ParameterName.WifiPassword, Type = VariantTypes.String, Data = tmpPass });

            return parameters;
        }

        /// <summary>
        /// Builds AutoStart, AutoUpdate and OperationMode items, plus ThingsBoardToken when a
        /// non-empty token exists.
        /// </summary>
        private static List<ParameterItem> GetStandardWritableParameters(IWallboxDto wb)
        {
            // Only the first token is used; a null or empty collection gives an empty string,
            // which later suppresses the item.
            var thingsBoardToken = wb.ThingsBoardTokens == null || !wb.ThingsBoardTokens.Any()
                ? string.Empty
                : wb.ThingsBoardTokens.ElementAt(0).Token;

            var autostart = wb.WallboxAttribute.Autostart;
            var scheduling = wb.WallboxAttribute.Scheduling;
            var autoUpdate = wb.WallboxAttribute.Autoupdate;
            // Convert.ToByte throws OverflowException for a value outside 0–255.
            var operationgMode = Convert.ToByte(wb.WallboxAttribute.OperationgMode);

            // AutoStart encodes two flags in one byte: autostart true gives 1 even if scheduling
            // is also true, scheduling alone gives 2, neither gives 0.
            var parameters = new List<ParameterItem>
                {
                    new() { Parameter = ParameterName.AutoStart, Type = VariantTypes.UInt8, Data = (byte)(autostart ? 1 : scheduling ? 2 : 0) },
                    new() { Parameter = ParameterName.AutoUpdate, Type = VariantTypes.Boolean, Data = autoUpdate },
                    new() { Parameter = ParameterName.OperationMode, Type = VariantTypes.UInt8, Data = operationgMode }
                };

            // An empty token is not written, so the device's existing value is left untouched by
            // this list.
            if (!string.IsNullOrEmpty(thingsBoardToken))
                parameters.Add(new ParameterItem
                { Parameter = ParameterName.ThingsBoardToken, Type = VariantTypes.String, Data = thingsBoardToken });

            return parameters;
        }

        /// <summary>
        /// Adds items that depend on firmware support; each candidate costs one awaited
        /// compatibility call.
        /// </summary>
        private async Task<List<ParameterItem>> GetNotStandardWritableParameters(IWallboxDto wb)
        {
            var result = new List<ParameterItem>();
            var ota = wb.GetOtaDto();

            // CableLck34 and CableLck12 are considered only for three-phase wallboxes;
            // single-phase ones skip both checks.
            if (wb.WallboxAttribute.EVSEIsThreePhase)
            {
                var deviceParameter1 = _mapperDic[ParameterName.CableLck34];
                var canWbManageCableLc3Cable = await _wallboxCommandsCompatibilityService.CanWbManageParameter(ota, deviceParameter1);

                // CableLck34 carries SupplyGridCurrentExtendedRangeSensorOn and CableLck12 carries
                // ThreePhaseAutoSwitchOn, each as a Boolean.
                if (canWbManageCableLc3Cable)
                    result.Add(new ParameterItem
                    { Parameter = ParameterName.CableLck34, Type = VariantTypes.Boolean, Data = wb.WallboxAttribute.SupplyGridCurrentExtendedRangeSensorOn });

                var deviceParameter2 = _mapperDic[ParameterName.CableLck12];
                var canWbManageCableLc1Cable = await _wallboxCommandsCompatibilityService.CanWbManageParameter(ota, deviceParameter2);
                if (canWbManageCableLc1Cable)
                    result.Add(new ParameterItem
                    { Parameter = ParameterName.CableLck12, Type = VariantTypes.Boolean, Data = wb.WallboxAttribute.ThreePhaseAutoSwitchOn });
            }

            // DryContact is checked for every wallbox and written as a byte cast of the attribute
            // value.
            var deviceParameter3 = _mapperDic[ParameterName.DryContact];
            var canWbManageDryContact = await _wallboxCommandsCompatibilityService.CanWbManageParameter(ota, deviceParameter3);

            if (canWbManageDryContact)
                result.Add(new ParameterItem
                {
                    Parameter = ParameterName.DryContact,
                    Type = VariantTypes.UInt8,
                    Data = (byte)wb.WallboxAttribute.DryContact
                });

            // May be empty when no check passes; the caller still appends the Wi-Fi items.
            return result;
        }
    }
}
