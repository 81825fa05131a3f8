/*
 * Describes a network: identity, address, grid phase and power limits, photovoltaic and
 * accumulation setup, time zone, eco mode and smart tariff settings. UserNetworkContract adds
 * whether the user administers it. EvseWithNetworkContract embeds NetworkContract,
 * NetworkDevicesContract holds a UserNetworkContract, and UserNetworkWithStatsContract extends it
 * with counts.
 */
using System;
using System.Collections.Generic;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Types;

namespace prilalin.lorremex.services.ApiContracts
{
    public class UserNetworkContract : NetworkContract
    {
        #region Properties

        /// <summary>
        /// Whether the user this contract was built for is an admin of the network.
        /// </summary>
        public bool IsAdmin { get; set; }

        #endregion
    }

    public class NetworkContract
    {
        #region Properties

        public string Id { get; set; }

        public string Uid { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public string ZipCode { get; set; }

        public string Country { get; set; }

        public NetworkType NetworkType { get; set; }

        public bool GridIsThreePhase { get; set; }

        public uint SupplyMaxPower { get; set; }

        public uint ChargersMaxPower { get; set; }

        public bool IsPhotovoltaic { get; set; }

        public bool IsPhotovoltaicThreePhase { get; set; }

        public bool IsAccumulation { get; set; }

        public uint AccumulationMaxPower { get; set; }

        public uint PhotovoltaicPeakPower { get; set; }

        public bool Arera { get; set; }

        public DateTime Updated { get; set; }

        public bool IsDeleted { get; set; }

        public byte SlaveNumber { get; set; }

        public string TimeZone { get; set; }
        
        public EcoModeType EcoModeType { get; set; }

        /// <summary>
        /// Kept apart from EcoModeType, so a network can carry a mode while eco is switched off.
        /// </summary>
        public bool EcoModeEnabled { get; set; }

        /// <summary>
        /// Nullable sequence, so readers must handle null as well as an empty schedule.
        /// </summary>
        public IEnumerable<EcoScheduleDto>? EcoSchedule { get; set; }

        public bool SmartTariffEnabled { get; set; }

        public bool SelfConsumptionEnabledOutOfTimeSlot { get; set; }

        /// <summary>
        /// Questo campo in centesimi mappa il costo della sessione per la legatura token.
        /// </summary>
        public short EnergyCostMulByThousand { get; set; }


        #endregion
    }
}
