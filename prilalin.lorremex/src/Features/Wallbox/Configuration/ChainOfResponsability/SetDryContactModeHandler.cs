using System;
using System.Threading.Tasks;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox.Configuration.ChainOfResponsability
{
    /// <summary>
    /// Chain node that writes only the dry-contact mode; any other selected parameter is passed on
    /// to the successor unchanged.
    /// </summary>
    public class SetDryContactModeHandler : BleHandler
    {
        private DeviceParameter? _parameterToUpdate;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetDryContactModeHandler"/> class.
        /// </summary>
        /// <param name="evseService">evse service.</param>
        /// <param name="maintenanceService">maintenance service.</param>
        /// <param name="wrapper">wrapper.</param>
        /// <param name="wallboxService">wallbox service.</param>
        /// <param name="networkService">network service.</param>
        /// <param name="isOcppEditingConfiguration">whether is ocpp editing configuration or not.</param>
        /// <param name="isInMaintenance">whether is in maintenance or not.</param>
        /// <param name="isOfflineMode">whether the app is in offline mode or not.</param>
        /// <param name="parameterToUpdate">parameter to update.</param>
        public SetDryContactModeHandler(
            IEvseService evseService,
            IMaintenanceService maintenanceService,
            IBleServiceWrapper wrapper,
            IWallboxService wallboxService,
            INetworkService networkService,
            bool isOcppEditingConfiguration,
            bool isInMaintenance,
            bool isOfflineMode,
            DeviceParameter? parameterToUpdate)
            : base(evseService, maintenanceService, wrapper, wallboxService, networkService, isOcppEditingConfiguration, isInMaintenance, isOfflineMode) => _parameterToUpdate = parameterToUpdate;

        /// <summary>
        /// Request logic.
        /// </summary>
        /// <param name="wallboxDto">Wallbox data.</param>
        /// <param name="networkDto">Network data.</param>
        /// <returns>Wallbox state after request.</returns>
        public override async Task<ChargerServiceState> HandleRequest(IWallboxDto wallboxDto, NetworkDto networkDto)
        {
            // A null parameter never matches, so a handler built without a selection always
            // forwards the request.
            if (_parameterToUpdate != null && _parameterToUpdate == DeviceParameter.DryContactMode)
            {
                // The token source is disposed when the block ends, so the timeout covers only the
                // Bluetooth write below, not the successor call.
                using (var cts = new System.Threading.CancellationTokenSource(BleServiceWrapperConsts.MediumCancellationTokenTimeout))
                {
                    var result =
                        await _wrapper.WriteDryContactMode(wallboxDto.WallboxAttribute.DryContact, cts);

                    // The write reports success as DryContactModeWritten rather than Ok; any other state,
                    // including a timeout, is returned as is and nothing is saved online.
                    if (result.State != ChargerServiceState.DryContactModeWritten)
                    {
                        return result.State;
                    }

                    // Offline mode counts as success once the charger has applied the value, and
                    // skips the online save.
                    if (IsOfflineMode)
                    {
                        return ChargerServiceState.Ok;
                    }

                    await UpdateWallbox(wallboxDto);
                    return ChargerServiceState.Ok;
                }
            }

            // If no handler in the chain claims the parameter, the last one returns Error.
            return successor != null ? await successor.HandleRequest(wallboxDto, networkDto) : ChargerServiceState.Error;
        }
    }
}
