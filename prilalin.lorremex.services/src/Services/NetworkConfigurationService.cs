/*
 * Validates a network's supply power and a wallbox's current limit against fixed ranges, and
 * reports the result as a ConfigurationTreeValidationResult code instead of throwing. The async
 * network check first tests the supply power range for the grid's phase type. When the network is
 * dynamic, it then finds the dynamic wallbox and asks the injected compatibility service whether
 * that wallbox can manage the three-phase grid max power parameter, and that answer picks the
 * upper cap. The injected service is the only state the class holds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Extensions;

namespace prilalin.lorremex.services.Services
{
    public class NetworkConfigurationService : INetworkConfigurationService
    {
        /// <summary>
        /// Power bounds are compared with SupplyMaxPower, and the mA bounds with SCCLimit. All
        /// comparisons use strict &lt; and &gt;, so a value equal to a bound is valid.
        /// </summary>
        public const ushort MonophaseMinPower = 2000;
        public const ushort MonophaseMaxPower = 15000;
        public const ushort TriphaseMinPower = 4500;
        /// <summary>
        /// This 30000 cap applies only when the dynamic wallbox cannot manage
        /// SupplyThreephaseGridMaxPower. Otherwise TriphaseMaxPower of 150000 is the cap.
        /// </summary>
        public const ushort TriphaseMaxPowerCT30 = 30000;
        public const uint TriphaseMaxPower = 150000;
        public const ushort WallboxMinCurrentmA = 6500;
        public const ushort WallboxMaxCurrentmA = 32000;
        public const ushort ChargyMinCurrentmA = 6500;
        public const ushort ChargyMaxCurrentInMode3mA = 20000;
        public const ushort ChargyMaxCurrentInMode2mA = 10000;
        public const ushort UrbanMinCurrentmA = 16000;
        public const ushort UrbanMaxCurrentmA = 64000;

        private readonly IWallboxCommandsCompatibilityService deviceCommandsCompatibilityService;

        public NetworkConfigurationService(IWallboxCommandsCompatibilityService deviceCommandsCompatibilityService)
        {
            this.deviceCommandsCompatibilityService = deviceCommandsCompatibilityService;
        }

        /// <summary>
        /// Check the configuration of exactly one network with its attached wallboxes :
        /// - maximum power
        /// - CT30/CT100 maximum power limit for the dynamic wallbox of this network
        /// </summary>
        public async Task<ConfigurationTreeValidationResult> IsConfigurationValid(NetworkDto network, IEnumerable<IWallboxDto> wallboxes = null)
        {
            // With no wallboxes according to SafeAny, only the phase-dependent power range is
            // checked.
            if (!wallboxes.SafeAny())
            {
                return IsConfigurationValid(network);
            }

            // The range check runs first, so a range failure is returned ahead of any CT30 or
            // CT100 result.
            var result = IsMaxPowerValid(network);
            if (result != ConfigurationTreeValidationResult.Ok)
            {
                return result;
            }

            // A network whose type is not Dynamic, and that IsNetworkDynamicPs does not report as
            // dynamic for these wallboxes, needs no CT check.
            if (network.NetworkAttributeDto.NetworkType != NetworkType.Dynamic && !network.IsNetworkDynamicPs(wallboxes))
            {
                return ConfigurationTreeValidationResult.Ok;
            }

            // For a Dynamic network type, Single() throws unless exactly one wallbox is given.
            // Otherwise the first wallbox in Dynamic operating mode is used, and if there is none
            // the result is Ok.
            var dynamic = network.NetworkAttributeDto.NetworkType == NetworkType.Dynamic ? wallboxes.Single() : wallboxes.FirstOrDefault(x => x.WallboxAttribute.OperationgMode == EVSEOperationgMode.Dynamic);
            if (dynamic == null)
            {
                return ConfigurationTreeValidationResult.Ok;
            }

            // Example: a three-phase supply of 40000 passes the 4500 to 150000 range. If the
            // wallbox cannot manage the parameter, 40000 > 30000 gives the Ct30 code; if it can,
            // the result is Ok.
            return !await deviceCommandsCompatibilityService.CanWbManageParameter(dynamic.GetOtaDto(), DeviceParameter.SupplyThreephaseGridMaxPower) ?
                (network.NetworkAttributeDto.SupplyMaxPower > TriphaseMaxPowerCT30 ? ConfigurationTreeValidationResult.SupplyThreephaseGridMaxPowerOutOfRangeForCt30 : ConfigurationTreeValidationResult.Ok)
                : (network.NetworkAttributeDto.SupplyMaxPower > TriphaseMaxPower ? ConfigurationTreeValidationResult.SupplyThreephaseGridMaxPowerOutOfRangeForCt100 : ConfigurationTreeValidationResult.Ok);
        }

        private static ConfigurationTreeValidationResult IsConfigurationValid(NetworkDto network)
        {
            return IsMaxPowerValid(network);
        }

        private static ConfigurationTreeValidationResult IsMaxPowerValid(NetworkDto network)
        {
            // Three-phase grids use the 4500 to 150000 range; other grids use the 2000 to 15000
            // range.
            return network.NetworkAttributeDto.GridIsThreePhase ? IsThreePhaseValid(network) : IsMonoPhaseValid(network);
        }

        private static ConfigurationTreeValidationResult IsThreePhaseValid(NetworkDto network)
        {
            return ValidateThreePhaseDefault(network);
        }

        private static ConfigurationTreeValidationResult ValidateThreePhaseDefault(NetworkDto network)
        {
            if (network.NetworkAttributeDto.SupplyMaxPower < TriphaseMinPower)
            {
                return ConfigurationTreeValidationResult.SupplyThreephaseGridMinPowerOutOfRange;
            }

            return network.NetworkAttributeDto.SupplyMaxPower > TriphaseMaxPower
                ? ConfigurationTreeValidationResult.SupplyThreephaseGridMaxPowerOutOfRangeForCt100
                : ConfigurationTreeValidationResult.Ok;
        }

        private static ConfigurationTreeValidationResult IsMonoPhaseValid(NetworkDto network)
        {
            var supplyMaxPower = network.NetworkAttributeDto.SupplyMaxPower;
            // Both bounds share one code. For example, 1500 and 16000 both return
            // SupplyMonophaseGridMinMaxPowerOutOfRange.
            return supplyMaxPower < MonophaseMinPower || supplyMaxPower > MonophaseMaxPower ? ConfigurationTreeValidationResult.SupplyMonophaseGridMinMaxPowerOutOfRange : ConfigurationTreeValidationResult.Ok;
        }

        public ConfigurationTreeValidationResult IsConfigurationEvseValid(IWallboxDto wallboxDto, uint SCCLimit)
        {
            // Dpm wallboxes skip every current check.
            if (wallboxDto.WallboxAttribute.Dpm)
            {
                return ConfigurationTreeValidationResult.Ok;
            }

            if (wallboxDto.IsChargy())
            {
                // Chargy in mode 2 allows 6500 to 10000 mA; any other Chargy mode allows 6500 to
                // 20000. For example, 15000 fails in mode 2 but passes in mode 3.
                if (wallboxDto.IsChargyMode2() ? SCCLimit < ChargyMinCurrentmA || SCCLimit > ChargyMaxCurrentInMode2mA :
                    SCCLimit < ChargyMinCurrentmA || SCCLimit > ChargyMaxCurrentInMode3mA)
                {
                    return wallboxDto.IsChargyMode2() ?
                    ConfigurationTreeValidationResult.WallboxMaxCurrentOutOfRangeForChargyMode2
                    : ConfigurationTreeValidationResult.WallboxMaxCurrentOutOfRangeForChargyMode3;
                }
            }
            else if (wallboxDto.IsUrban())
            {
                // Urban devices allow 16000 to 64000 mA, and all other wallboxes allow 6500 to
                // 32000.
                if (SCCLimit < UrbanMinCurrentmA || SCCLimit > UrbanMaxCurrentmA)
                {
                    return ConfigurationTreeValidationResult.UrbanMaxCurrentOutOfRange;
                }
            }
            else
            {
                if (SCCLimit < WallboxMinCurrentmA || SCCLimit > WallboxMaxCurrentmA)
                {
                    return ConfigurationTreeValidationResult.WallboxMaxCurrentOutOfRange;
                }
            }
            return ConfigurationTreeValidationResult.Ok;
        }

        public bool IsChosenLayoutValid(NetworkDto network)
        {
            // Only three-phase Dynamic networks are limited here, to 4500 to 150000, with no CT30
            // cap. Every other layout returns true.
            if (network.NetworkAttributeDto.GridIsThreePhase && network.NetworkAttributeDto.NetworkType == NetworkType.Dynamic)
            {
                var triphaseMaxPower = network.NetworkAttributeDto.SupplyMaxPower;
                return triphaseMaxPower >= TriphaseMinPower && triphaseMaxPower <= TriphaseMaxPower;
            }

            return true;
        }
    }
}
