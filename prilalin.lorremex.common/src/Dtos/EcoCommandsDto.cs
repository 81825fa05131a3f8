/*
 * Combines three EcoCommandsInfoDto entries into flags telling which eco modes can be managed and
 * which one is selected. The static import lets the reasons be named without the enclosing class.
 */
using static prilalin.lorremex.common.Dtos.EcoCommandsInfoDto;

namespace prilalin.lorremex.common.Dtos
{
    public class EcoCommandsDto
    {
        public bool IsSupported { get; set; }
        public EcoCommandsInfoDto SelfConsumption { get; set; }
        public EcoCommandsInfoDto ScheduledCharging { get; set; }
        public EcoCommandsInfoDto SmartTariff { get; set; }
        /// <summary>
        /// False only when self-consumption cannot be activated and its reason is a wrong profile,
        /// a wrong network layout or missing photovoltaic. For example, CanActivate false with
        /// DeviceOffline still gives true. SelfConsumption must be non-null.
        /// </summary>
        public bool CanSelfConsumtpionBeManaged =>
            !(!SelfConsumption!.CanActivate && (SelfConsumption.CommandPreventingReason == EnumCommandPreventingReason.WrongDeviceProfile
                                                || SelfConsumption.CommandPreventingReason == EnumCommandPreventingReason.WrongNetworkLayout
                                                || SelfConsumption.CommandPreventingReason == EnumCommandPreventingReason.SelfConsumptionNotAvailableWithoutPhotovoltaic));
        /// <summary>
        /// False only when neither scheduled charging nor smart tariff can activate, and either
        /// scheduled charging reports a profile or layout reason or both report
        /// NetworkWithWrongEcoConfig.
        /// </summary>
        public bool CanScheduledChargingBeManaged =>
            !(!ScheduledCharging!.CanActivate && !SmartTariff!.CanActivate && (ScheduledCharging.CommandPreventingReason == EnumCommandPreventingReason.WrongDeviceProfile
                                                || ScheduledCharging.CommandPreventingReason == EnumCommandPreventingReason.WrongNetworkLayout
                                                || (ScheduledCharging.CommandPreventingReason == EnumCommandPreventingReason.NetworkWithWrongEcoConfig
                                                    && SmartTariff.CommandPreventingReason == EnumCommandPreventingReason.NetworkWithWrongEcoConfig)));
        public bool IsSelfConsumptionSelected => CanSelfConsumtpionBeManaged && SelfConsumption.Activated;
        public bool IsScheduledSelected => CanScheduledChargingBeManaged && (SmartTariff.Activated || ScheduledCharging.Activated);
        public bool IsStandardSelected =>!ScheduledCharging.Activated && !SelfConsumption.Activated && ! SmartTariff.Activated;
    }
}
