/*
 * Base for the BLE configuration handlers. It holds the services and three flags that are fixed at
 * construction. Each subclass's HandleRequest either takes a wallbox and network request or passes
 * it to the successor set through SetSuccessor. The protected helpers save the results through the
 * wallbox, EVSE and network services.
 */
using Plugin.BLE.Abstractions.Contracts;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox.Configuration.ChainOfResponsability;

/// <summary>
/// `The BleHandler class is an abstract class that defines the basic structure for handling requests 
/// in a chain of responsibility pattern.`
/// </summary>
public abstract class BleHandler
{
    /// <summary>
    /// Next handler in the chain; it stays null for the last handler, so a subclass must check it
    /// before forwarding.
    /// </summary>
    protected BleHandler successor;
    protected readonly IEvseService _evseService;
    protected readonly IMaintenanceService _maintenanceService;
    protected readonly IBleServiceWrapper _wrapper;
    protected readonly IWallboxService _wallboxService;
    protected readonly INetworkService _networkService;

    /// <summary>
    /// These three flags are read-only after construction, so a handler's branch choice is fixed
    /// for its lifetime.
    /// </summary>
    protected bool IsOcppEditingConfiguration { get; }
    protected bool IsInMaintenance { get; }
    protected bool IsOfflineMode { get; }

    public abstract Task<ChargerServiceState> HandleRequest(IWallboxDto wallboxDto, NetworkDto networkDto);

    public BleHandler(IEvseService evseService, IMaintenanceService maintenanceService, IBleServiceWrapper wrapper, IWallboxService wallboxService, INetworkService networkService, bool isOcppEditingConfiguration, bool isInMaintenance, bool isOfflineMode)
    {
        _evseService = evseService;
        _maintenanceService = maintenanceService;
        _wrapper = wrapper;
        _wallboxService = wallboxService;
        _networkService = networkService;
        IsOcppEditingConfiguration = isOcppEditingConfiguration;
        IsInMaintenance = isInMaintenance;
        IsOfflineMode = isOfflineMode;
    }


    public void SetSuccessor(BleHandler successor)
    {
        this.successor = successor;
    }

    protected async Task UpdateWallboxesAndNetwork(IWallboxDto wallboxDto, NetworkDto networkDto)
    {
        // The wallbox is saved first; if that call throws, the network is not updated.
        await _wallboxService.UpdateWallboxAsync(wallboxDto);

        // A null network DTO skips the network update, so wallbox-only requests can use this
        // helper.
        if (networkDto != null)
        {
            await _networkService.UpdateNetworkAsync(networkDto);
        }
    }

    protected async Task UpdateEvseAndNetwork(Func<Task> updateAction, NetworkDto networkDto)
    {
        // The caller supplies the EVSE update (the OCPP handler passes an attribute patch), and
        // the network is only saved once it has completed.
        await updateAction();

        if (networkDto != null)
        {
            await _networkService.UpdateNetworkAsync(networkDto);
        }
    }

    protected async Task UpdateWallbox(IWallboxDto wallboxDto)
    {
        await _wallboxService.UpdateWallboxAsync(wallboxDto);
    }
}
