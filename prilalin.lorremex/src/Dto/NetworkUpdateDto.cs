/*
 * Records which network settings an edit touched and turns that record into a decision about what
 * must be pushed where. An edit starts with StartEditing, and each Update method returns a fresh
 * copy with one more flag set; UpdateNetworkType also replaces the network type. UpdateNeeded then
 * reads the accumulated flags against the network's wallboxes. It first checks the wallbox layout
 * for the current type, throwing with a message from GetError, then picks an UpdateAction and,
 * when the wallbox itself must be written, the wallbox to target.
 */
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Extensions;

namespace prilalin.lorremex.Dto
{
    public class NetworkUpdateDto
    {
        /// <summary>
        /// Outcome of UpdateNeeded: TbNetworkAndWbAndBleUpdate and TbNetworkAndWbAndRpcUpdate are
        /// always returned with a target wallbox, while TbNetworkUpdate and TbNetworkAndWbUpdate
        /// always come with null.
        /// </summary>
        internal enum UpdateAction
        {
            TbNetworkUpdate,
            TbNetworkAndWbUpdate,
            TbNetworkAndWbAndBleUpdate,
            TbNetworkAndWbAndRpcUpdate
        }
        /// <summary>
        /// Network type that the checks and the switch in UpdateNeeded use; it is set at
        /// StartEditing and changed only by UpdateNetworkType.
        /// </summary>
        private NetworkType Type { get; set; }
        public bool ChargersMaxPowerUpdated { get; private set; }
        private bool SupplyMaxPowerUpdated { get; set; }
        private bool NetworkTypeUpdated { get; set; }
        private bool AreraUpdated { get; set; }
        private bool PhotovoltaicUpdated { get; set; }
        public bool PhotovoltaicPhaseUpdated { get; private set; }
        private bool GridPhaseUpdated { get; set; }
        private bool SlaveNumberUpdated { get; set; }
        private bool WbSccLimitUpdated { get; set; }
        private bool WbDpmUpdated { get; set; }
        private bool WbPhaseUpdated { get; set; }

        private NetworkUpdateDto(NetworkType type)
        {
            Type = type;
        }


        /// <summary>
        /// Entry point of an edit, since the constructor is private; every update flag starts
        /// false.
        /// </summary>
        internal static NetworkUpdateDto StartEditing(NetworkType type)
        {
            return new NetworkUpdateDto(type);
        }

        /// <summary>
        /// Like every Update method, this leaves the current instance untouched and returns a copy
        /// with one flag set, so calls chain: StartEditing(t).UpdateDpm().UpdateGridPhase() carries
        /// both flags.
        /// </summary>
        internal NetworkUpdateDto UpdateDpm()
        {
            var copy = CreateDeepCopy();
            copy.WbDpmUpdated = true;
            return copy;
        }
        internal NetworkUpdateDto UpdateWbPhase()
        {
            var copy = CreateDeepCopy();
            copy.WbPhaseUpdated = true;
            return copy;
        }

        internal NetworkUpdateDto UpdateWbSccLimit()
        {
            var copy = CreateDeepCopy();
            copy.WbSccLimitUpdated = true;
            return copy;
        }

        internal NetworkUpdateDto UpdateGridPhase()
        {
            var copy = CreateDeepCopy();
            copy.GridPhaseUpdated = true;
            return copy;
        }

        internal NetworkUpdateDto UpdateSupplyMaxPower()
        {
            var copy = CreateDeepCopy();
            copy.SupplyMaxPowerUpdated = true;
            return copy;
        }
        internal NetworkUpdateDto UpdateChargersMaxPower()
        {
            var copy = CreateDeepCopy();
            copy.ChargersMaxPowerUpdated = true;
            return copy;
        }
        /// <summary>
        /// Besides marking the change, this swaps the type that UpdateNeeded checks against, so the
        /// checks follow the new type rather than the one given to StartEditing.
        /// </summary>
        internal NetworkUpdateDto UpdateNetworkType(NetworkType networkType)
        {
            var copy = CreateDeepCopy();
            copy.NetworkTypeUpdated = true;
            copy.Type = networkType;
            return copy;
        }
        internal NetworkUpdateDto UpdateArera()
        {
            var copy = CreateDeepCopy();
            copy.AreraUpdated = true;
            return copy;
        }

        internal NetworkUpdateDto UpdatePhotovoltaic()
        {
            var copy = CreateDeepCopy();
            copy.PhotovoltaicUpdated = true;
            return copy;
        }

        internal NetworkUpdateDto UpdatePhotovoltaicPhase()
        {
            var copy = CreateDeepCopy();
            copy.PhotovoltaicPhaseUpdated = true;
            return copy;
        }

        internal NetworkUpdateDto UpdateSlaveNumber()
        {
            var copy = CreateDeepCopy();
            copy.SlaveNumberUpdated = true;
            return copy;
        }
        /// <summary>
        /// Returns the action plus the wallbox to write directly, or null when no single wallbox is
        /// targeted. A flag that no branch reads for the current type triggers no wallbox write;
        /// for example, SlaveNumberUpdated matters only for PowerSharing.
        /// </summary>
        internal (UpdateAction, IWallboxDto?) UpdateNeeded(IList<IWallboxDto> wallboxes)
        {
            // With no wallboxes there is nothing to check or write, so only the network record is
            // updated.
            if (!wallboxes.SafeAny()) { return (UpdateAction.TbNetworkUpdate, null); }

            // A manual network may hold at most one wallbox, and the list is non-empty here, so
            // past this check it holds exactly one, which the Single calls in the Manual branch
            // rely on.
            if (Type == NetworkType.Manual && wallboxes.Count > 1)
            {
                throw new Exception(GetError(NetworkType.Manual, wallboxes));
            }
            // Power sharing allows at most one master; for example, masters A and B cause a throw
            // whose message lists only those two serial numbers.
            if (Type == NetworkType.PowerSharing && wallboxes.Count(x => x.WallboxAttribute.OperationgMode == EVSEOperationgMode.Master) > 1)
            {
                throw new Exception(GetError(NetworkType.PowerSharing, wallboxes));
            }
            // An external-master network must contain no wallbox in Master mode at all.
            if (Type == NetworkType.ExternalMaster && wallboxes.SafeAny(x => x.WallboxAttribute.OperationgMode == EVSEOperationgMode.Master))
            {
                throw new Exception(GetError(NetworkType.ExternalMaster, wallboxes));
            }
            switch (Type)
            {
                case NetworkType.Manual:
                    // Any of these flags means the single wallbox must be rewritten over BLE, with
                    // or without a type change; with none set, a manual network gets
                    // TbNetworkAndWbUpdate and no target.
                    if (WbSccLimitUpdated || WbDpmUpdated || GridPhaseUpdated || SupplyMaxPowerUpdated || AreraUpdated || PhotovoltaicUpdated)
                    {
                        return NetworkTypeUpdated ? (UpdateAction.TbNetworkAndWbAndBleUpdate, wallboxes.Single()) : (UpdateAction.TbNetworkAndWbAndBleUpdate, wallboxes.Single());
                    }
                    return (UpdateAction.TbNetworkAndWbUpdate, null);
                case NetworkType.PowerSharing:
                    if (SupplyMaxPowerUpdated || WbDpmUpdated || SlaveNumberUpdated || GridPhaseUpdated || ChargersMaxPowerUpdated || WbPhaseUpdated)
                    {
                        // Reached only with zero masters, because more than one already threw
                        // above; with no master to write to, only the network is updated.
                        if (wallboxes.Count(x => x.WallboxAttribute.OperationgMode == EVSEOperationgMode.Master) != 1)
                        {
                            return (UpdateAction.TbNetworkUpdate, null);
                        }
                        return (UpdateAction.TbNetworkAndWbAndBleUpdate, wallboxes.Single(x => x.WallboxAttribute.OperationgMode == EVSEOperationgMode.Master));
                    }
                    return (UpdateAction.TbNetworkUpdate, null);
                case NetworkType.Standalone:
                    // Standalone has no layout check above, so Single here needs exactly one
                    // wallbox and throws InvalidOperationException for zero or several.
                    if (WbSccLimitUpdated || WbDpmUpdated)
                    {
                        // Multi-socket wallboxes receive the change by RPC instead of BLE.
                        if (wallboxes.Single().IsMultiSockets())
                        {
                            return (UpdateAction.TbNetworkAndWbAndRpcUpdate, wallboxes.Single());
                        }

                        return (UpdateAction.TbNetworkAndWbAndBleUpdate, wallboxes.Single());
                    }

                    return (UpdateAction.TbNetworkUpdate, null);

                default:
                    return (UpdateAction.TbNetworkUpdate, null);
            }
        }

        /// <summary>
        /// Builds the exception text for the three checks in UpdateNeeded, joining serial numbers
        /// with commas: every wallbox for Manual, only the masters for PowerSharing and
        /// ExternalMaster.
        /// </summary>
        private string GetError(NetworkType type, IList<IWallboxDto> wallboxes)
        {
            string message;
            switch (type)
            {
                case NetworkType.Manual:
                    message = "Power management network cannot have more than 1 wallbox configured (" + string.Join(",", wallboxes.Select(x => x.SerialNumber)) + ")";
                    break;
                case NetworkType.PowerSharing:
                    message = "Power sharing (Master and slave) network cannot have more than 1 master configured (" + string.Join(",", wallboxes.Where(x => x.WallboxAttribute.OperationgMode == EVSEOperationgMode.Master).Select(x => x.SerialNumber)) + ")";
                    break;
                case NetworkType.ExternalMaster:
                    message = "External Master network cannot have master configured (" + string.Join(",", wallboxes.Where(x=>x.WallboxAttribute.OperationgMode == EVSEOperationgMode.Master).Select(x => x.SerialNumber)) + ")";
                    break;
                default:
                    // Only the three types checked in UpdateNeeded have a message.
                    throw new NotImplementedException();
            }
            return message;
        }

        /// <summary>
        /// MemberwiseClone copies each property, and the flags are bools, so setting one on the
        /// copy leaves the original unchanged.
        /// </summary>
        public NetworkUpdateDto CreateDeepCopy() => (NetworkUpdateDto)MemberwiseClone();
    }
}
