using System;
using System.Threading.Tasks;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox.Configuration.ChainOfResponsability
{
    /// <summary>
    /// Chain node for the extended grid-current range; unlike its siblings, it also rewrites the
    /// full network configuration after the single value.
    /// </summary>
    internal class SetSupplyGridCurrentExtendedRangeSensorOnHandler : BleHandler
    {
        private DeviceParameter? _parameterToUpdate;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetSupplyGridCurrentExtendedRangeSensorOnHandler"/> class.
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
        public SetSupplyGridCurrentExtendedRangeSensorOnHandler(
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
            // Matches on GridCurrentRangeSelection, not on a name like the class; a null selection
            // is forwarded.
            if (_parameterToUpdate != null && _parameterToUpdate == DeviceParameter.GridCurrentRangeSelection)
            {
                using (var cts = new System.Threading.CancellationTokenSource(BleServiceWrapperConsts.MediumCancellationTokenTimeout))
                {
                    var result =
                        await _wrapper.WriteSupplyGridCurrentExtendedRangeSensorOn(
                            wallboxDto.WallboxAttribute.SupplyGridCurrentExtendedRangeSensorOn, cts);

                    // Success for this write is SupplyGridCurrentExtendedRangeSensorOnWritten; any other state
                    // stops the chain before the configuration is touched.
                    if (result.State != ChargerServiceState.SupplyGridCurrentExtendedRangeSensorOnWritten)
                    {
                        return result.State;
                    }

                    // This reuses the same token source, so the single write and the full
                    // configuration write share one medium timeout between them.
                    var networkResult = await _wrapper.WriteConfigurationAsync(new NetworkWallboxDto(networkDto, wallboxDto), cts);

                    // A failed configuration write returns its own state even though the range
                    // value was already applied on the charger.
                    if (networkResult.State != ChargerServiceState.WriteConfigurationDone)
                    {
                        return networkResult.State;
                    }

                    // Offline mode ends here with Ok, after both charger writes have succeeded and
                    // without the online save.
                    if (IsOfflineMode)
                    {
                        return ChargerServiceState.Ok;
                    }

                    await UpdateWallbox(wallboxDto);
                    return ChargerServiceState.Ok;
                }
            }

            // Error is returned when this is the last node and no handler matched.
            return successor != null ? await successor.HandleRequest(wallboxDto, networkDto) : ChargerServiceState.Error;
        }
    }
}
