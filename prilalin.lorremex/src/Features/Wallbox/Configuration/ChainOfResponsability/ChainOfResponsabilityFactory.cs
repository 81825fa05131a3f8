/*
 * Builds the two fixed handler chains and returns the head of each. For BLE configuration, one set
 * of services and flags is handed to every handler. For RPC device commands, an RPC service and
 * the command are handed to every handler. Each call builds new handler instances, so no chain or
 * successor link is shared between requests. The order of the SetSuccessor calls decides which
 * handler sees a request first.
 */
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Features.Wallbox.Configuration.ChainOfResponsability.RpcHandlers;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox.Configuration.ChainOfResponsability;

internal class ChainOfResponsabilityFactory
{
    /// <summary>
    /// The result is passed through unchanged from BleChain.GetChain. ocppConfigurationChanged
    /// becomes each handler's IsOcppEditingConfiguration flag. _parameterToUpdate may be null and
    /// reaches only the three parameter-specific handlers.
    /// </summary>
    public static BleHandler GetBleHandler(
    IEvseService evseService,
    IMaintenanceService maintenanceService,
    IBleServiceWrapper wrapper,
    IWallboxService wallboxService,
    INetworkService networkService,
    bool ocppConfigurationChanged,
    bool isInMaintenance,
    bool isOfflineMode,
    DeviceParameter? _parameterToUpdate)
    {
        var bleChain = new BleChain(
                                     evseService,
                                     maintenanceService,
                                     wrapper,
                                     wallboxService,
                                     networkService,
                                     ocppConfigurationChanged,
                                     isInMaintenance,
                                     isOfflineMode,
                                     _parameterToUpdate);
        return bleChain.GetChain();

    }


    /// <summary>
    /// The optional network parameters default to null. Only the local-master static available
    /// power handler receives them, so the other RPC handlers never see network or maintenance
    /// services.
    /// </summary>
    public static RpcHandler GetRpcCommandHandler(
        IRpcService rpcService,
        DeviceCommand commandToSend,
        RpcChainUpdateNetworkParametersDto? rpcChainUpdateNetworkParametersDto = null)
    {
        var rpcChain = new RpcChain(rpcService, commandToSend, rpcChainUpdateNetworkParametersDto);
        return rpcChain.GetChain();

    }


    /// <summary>
    /// Carries the extra services and state that one RPC handler needs. With the parameterless
    /// constructor, the properties stay null and IsInMaintenance stays false until they are set.
    /// </summary>
    public class RpcChainUpdateNetworkParametersDto
    {
        public INetworkService NetworkService { get; set; }
        public IMaintenanceService MaintenanceService { get; set; }
        public bool IsInMaintenance { get; set; }
        public NetworkDto NetworkDto { get; set; }

        public RpcChainUpdateNetworkParametersDto(
            INetworkService networkService,
            IMaintenanceService maintenanceService,
            bool isInMaintenance,
            NetworkDto networkDto)
        {
            NetworkService = networkService;
            MaintenanceService = maintenanceService;
            IsInMaintenance = isInMaintenance;
            NetworkDto = networkDto;
        }

        public RpcChainUpdateNetworkParametersDto() { }
    }

    /// <summary>
    /// Keeps the RPC service, the command and the optional network parameters until GetChain builds
    /// the handlers from them.
    /// </summary>
    public class RpcChain
    {
        private readonly IRpcService _rpcService;
        private readonly DeviceCommand _wallboxParameterToUpdate;
        private readonly RpcChainUpdateNetworkParametersDto? _rpcChainUpdateNetworkParametersDto;

        public RpcChain(IRpcService rpcService,
                                    DeviceCommand wallboxParameterToUpdate,
                                    RpcChainUpdateNetworkParametersDto? rpcChainUpdateNetworkParametersDto = null)
        {
            _rpcService = rpcService;
            _wallboxParameterToUpdate = wallboxParameterToUpdate;
            _rpcChainUpdateNetworkParametersDto = rpcChainUpdateNetworkParametersDto;
        }

        /// <summary>
        /// Every handler gets the same RPC service and command. The chain runs SCC limit,
        /// scheduling, autostart, local-master static power, OCPP and finally the error handler, in
        /// that order.
        /// </summary>
        internal RpcHandler GetChain()
        {
            var sccLimitHandler = new SccLimitHandler(_rpcService,
                                                      _wallboxParameterToUpdate);
             
            var schedulingHandler = new SchedulingHandler(_rpcService, _wallboxParameterToUpdate);
            var autostartHandler = new AutostartHandler(_rpcService, _wallboxParameterToUpdate);
            var localMasterStaticHandler = new LocalMasterStaticAvailablePowerHandler(_rpcService,
                                                                                      _wallboxParameterToUpdate,
                                                                                      _rpcChainUpdateNetworkParametersDto);
            var ocppHandler = new OcppHandler(_rpcService, _wallboxParameterToUpdate);
            var errorRpcHandler = new ErrorRpcHandler(_rpcService, _wallboxParameterToUpdate);

            sccLimitHandler.SetSuccessor(schedulingHandler);
            schedulingHandler.SetSuccessor(autostartHandler);
            autostartHandler.SetSuccessor(localMasterStaticHandler);
            localMasterStaticHandler.SetSuccessor(ocppHandler);
            // The error handler is linked last and given no successor, so it is where the chain
            // ends.
            ocppHandler.SetSuccessor(errorRpcHandler);
            
            // Callers start at the SCC limit handler; the later handlers are reached only through
            // the successor links.
            return sccLimitHandler;
        }
    }

    public class BleChain
    {
        private readonly IMaintenanceService _maintenanceService;
        private readonly IBleServiceWrapper _wrapper;
        private readonly IWallboxService _wallboxService;
        private readonly IEvseService _evseService;
        private readonly INetworkService _networkService;
        private readonly IRpcService _rpcService;
        /// <summary>
        /// Passed to every handler as its OCPP-editing flag. Because the OCPP handler comes first,
        /// setting this flag routes the request to the OCPP write before any other handler.
        /// </summary>
        private bool OcppConfigurationChanged { get; }
        public bool IsInMaintenance { get; }
        public bool IsOfflineMode { get; }
        /// <summary>
        /// May be null and is given only to the three-phase, dry-contact and supply-grid handlers.
        /// </summary>
        private DeviceParameter? _wallboxParameterToUpdate { get; }

        public BleChain(
            IEvseService evseService,
            IMaintenanceService maintenanceService,
            IBleServiceWrapper wrapper,
            IWallboxService wallboxService,
            INetworkService networkService,
            bool ocppConfigurationChanged,
            bool isInMaintenance,
            bool isOfflineMode,
            DeviceParameter? wallboxParameterToUpdate)
        {
            _evseService = evseService;
            _maintenanceService = maintenanceService;
            _wrapper = wrapper;
            _wallboxService = wallboxService;
            _networkService = networkService;
            OcppConfigurationChanged = ocppConfigurationChanged;
            IsInMaintenance = isInMaintenance;
            IsOfflineMode = isOfflineMode;
            _wallboxParameterToUpdate = wallboxParameterToUpdate;
        }
        /// <summary>
        /// The order is OCPP editing, three-phase auto switch, dry contact mode, supply grid
        /// sensor, then default. The OCPP handler returns without forwarding when its flag is set,
        /// so the later handlers run only when OCPP is not being edited.
        /// </summary>
        internal BleHandler GetChain()
        {
            var ocppConfigurationHandler = new OcppEditingConfigurationHandler(_evseService, _maintenanceService, _wrapper,
                                                                       _wallboxService, _networkService, OcppConfigurationChanged,
                                                                       IsInMaintenance, IsOfflineMode);
            var threePhaseAutoSwitchHandler = new SetThreePhaseAutoSwitchOnHandler(_evseService, _maintenanceService, _wrapper,
                                                                                   _wallboxService, _networkService, OcppConfigurationChanged,
                                                                                   IsInMaintenance, IsOfflineMode, _wallboxParameterToUpdate);
            var dryContactModeHandler = new SetDryContactModeHandler(_evseService, _maintenanceService, _wrapper,
                                                                                    _wallboxService, _networkService, OcppConfigurationChanged,
                                                                                    IsInMaintenance, IsOfflineMode, _wallboxParameterToUpdate);

            var supplyGridExtendedRangeSensorOffHandler = new SetSupplyGridCurrentExtendedRangeSensorOnHandler(_evseService, _maintenanceService, _wrapper,
                                                                                    _wallboxService, _networkService, OcppConfigurationChanged,
                                                                                    IsInMaintenance, IsOfflineMode, _wallboxParameterToUpdate);

            // The default handler takes no parameter-to-update. Its HandleRequest writes the whole
            // configuration and never calls a successor, which makes it the end of the chain.
            var defaultHandler = new DefaultBleHandler(_evseService, _maintenanceService, _wrapper, 
                                                       _wallboxService, _networkService, OcppConfigurationChanged,
                                                       IsInMaintenance, IsOfflineMode);

            ocppConfigurationHandler.SetSuccessor(threePhaseAutoSwitchHandler);
            threePhaseAutoSwitchHandler.SetSuccessor(dryContactModeHandler);
            dryContactModeHandler.SetSuccessor(supplyGridExtendedRangeSensorOffHandler);
            // Without this link, requests that no earlier handler takes would go no further than
            // the supply-grid handler.
            supplyGridExtendedRangeSensorOffHandler.SetSuccessor(defaultHandler);

            // Return the first handler in the chain
            return ocppConfigurationHandler;
        }
    }
}
