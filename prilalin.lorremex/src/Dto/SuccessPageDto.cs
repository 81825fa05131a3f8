/*
 * Describes a success page: network, wallbox, an optional OCPP configuration, three mode flags and
 * a command to run. Each factory fixes the flags. Create leaves all three false, the maintenance
 * variant sets Maintenance and FromEditNetwork, and the offline variant sets OffineMode. Only the
 * overload taking OtaToAssign builds an OcppConfigurationDto; the others pass null. A missing
 * command becomes an empty SuccessPageCommandToExecute.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto
{
    internal class SuccessPageDto
    {
        private SuccessPageDto(NetworkDto network, IWallboxDto wallbox, OcppConfigurationDto ocppConfigurationDto, bool maintenance, bool offineMode, bool fromEditNetwork, SuccessPageCommandToExecute commandToExecute = null)
        {
            Network = network;
            Wallbox = wallbox;
            OcppConfigurationDto = ocppConfigurationDto;
            Maintenance = maintenance;
            OffineMode = offineMode;
            FromEditNetwork = fromEditNetwork;
            // Replacing null here means CommandToExecute is non-null right after construction, so
            // readers of a fresh instance need no null check.
            CommandToExecute = commandToExecute ?? SuccessPageCommandToExecute.CreateEmpty();
        }

        public NetworkDto Network { get; }

        public IWallboxDto Wallbox { get; }

        public OcppConfigurationDto OcppConfigurationDto { get; }

        public bool Maintenance { get; }

        public bool OffineMode { get; }

        public bool FromEditNetwork { get; }

        public SuccessPageCommandToExecute CommandToExecute { get; set; }

        internal static SuccessPageDto Create(IWallboxDto wallbox, NetworkDto network, SuccessPageCommandToExecute commandToExecute = null)
        {
            return new SuccessPageDto(network, wallbox, null, false, false, false, commandToExecute);
        }

        /// <summary>
        /// Sets Maintenance and FromEditNetwork to true together, leaves OffineMode false and
        /// passes no OCPP configuration.
        /// </summary>
        internal static SuccessPageDto CreateForMaintenanceFromEditNetwork(IWallboxDto wallbox, NetworkDto network, SuccessPageCommandToExecute commandToExecute = null)
        {
            return new SuccessPageDto(network, wallbox, null, true, false, true, commandToExecute);
        }

        /// <summary>
        /// Only OffineMode is true and no OCPP configuration is attached.
        /// </summary>
        internal static SuccessPageDto CreateForOfflineMode(IWallboxDto wallbox, NetworkDto network, SuccessPageCommandToExecute commandToExecute = null)
        {
            return new SuccessPageDto(network, wallbox, null, false, true, false, commandToExecute);
        }

        /// <summary>
        /// Builds the OCPP configuration from otaToAssign, cpoDto (which may be null) and the
        /// changed flag; all three mode flags stay false.
        /// </summary>
        internal static SuccessPageDto Create(IWallboxDto wallbox, NetworkDto network, bool ocppConfigurationChanged, OtaToAssign otaToAssign, CpoDto cpoDto = null, SuccessPageCommandToExecute commandToExecute = null)
        {
            return new SuccessPageDto(network, wallbox, OcppConfigurationDto.Create(otaToAssign, cpoDto, ocppConfigurationChanged), false, false, false, commandToExecute);
        }
    }

    /// <summary>
    /// Holds either a device command or a device parameter to write. Each Create overload sets one
    /// of them, and CreateEmpty sets neither.
    /// </summary>
    public class SuccessPageCommandToExecute
    {
        private SuccessPageCommandToExecute(DeviceCommand? deviceCommandToExecute, DeviceParameter? deviceParameterToWrite)
        {
            // The command property is not nullable, so a missing command is stored as the cast
            // value -1. An empty or parameter-only instance therefore holds -1 here, while an
            // unset parameter stays null.
            DeviceCommandToExecute = deviceCommandToExecute ?? (DeviceCommand)(-1);
            DeviceParameterToWrite = deviceParameterToWrite;
        }

        public DeviceCommand DeviceCommandToExecute { get; set; }

        public DeviceParameter? DeviceParameterToWrite { get; set; }

        public static SuccessPageCommandToExecute Create(DeviceCommand deviceCommandToExecute)
        {
            return new SuccessPageCommandToExecute(deviceCommandToExecute, null);
        }

        public static SuccessPageCommandToExecute Create(DeviceParameter deviceParameterToWrite)
        {
            return new SuccessPageCommandToExecute(null, deviceParameterToWrite);
        }

        public static SuccessPageCommandToExecute CreateEmpty()
        {
            return new SuccessPageCommandToExecute(null, null);
        }
    }
}
