using System;
using System.Threading.Tasks;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox.Configuration.ChainOfResponsability
{
    /// <summary>
    /// Chain node for the three-phase auto-switch setting; forwards every other parameter.
    /// </summary>
    internal class SetThreePhaseAutoSwitchOnHandler : BleHandler
    {
        private DeviceParameter? _parameterToUpdate;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetThreePhaseAutoSwitchOnHandler"/> class.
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
        public SetThreePhaseAutoSwitchOnHandler(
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
            // A null selection never matches, so the request goes to the successor.
            if (_parameterToUpdate != null && _parameterToUpdate == DeviceParameter.ThreePhaseAutoSwitch)
            {
                // Disposed at block end; the timeout bounds only this handler's write.
                using (var cts = new System.Threading.CancellationTokenSource(BleServiceWrapperConsts.MediumCancellationTokenTimeout))
                {
                    var result =
                        await _wrapper.WriteThreePhaseAutoSwitch(wallboxDto.WallboxAttribute.ThreePhaseAutoSwitchOn, cts);

                    // The charger confirms with ThreePhaseAutoSwitchOnWritten; every other state is
                    // handed back and the online save is skipped.
                    if (result.State != ChargerServiceState.ThreePhaseAutoSwitchOnWritten)
                    {
                        return result.State;
                    }

                    // When offline, the value stays only on the charger and the result is still
                    // Ok.
                    if (IsOfflineMode)
                    {
                        return ChargerServiceState.Ok;
                    }

                    await UpdateWallbox(wallboxDto);
                    return ChargerServiceState.Ok;
                }
            }

            // End of chain without a match gives Error.
            return successor != null ? await successor.HandleRequest(wallboxDto, networkDto) : ChargerServiceState.Error;
        }
    }
}
