/*
 * Pushes offline edits of networks and wallboxes, queued locally, back through the network,
 * wallbox and EVSE services. For each kind, the queued records are grouped by key (Uid or
 * SerialNumber), and only the record with the latest Updated value is kept, so several offline
 * edits of one item collapse to one. Each kept record is then matched to an item that already
 * exists, and records with no match are skipped. UpdateTbFromAllLocal runs networks before
 * wallboxes, while the two Has… methods only report whether anything is queued.
 */
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.OfflineEditDtos;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.Helpers;
using prilalin.lorremex.repositories.Models.OfflineEditModels;

namespace prilalin.lorremex.services.Services;

public class OfflineEditService : IOfflineEditService
{
    private readonly INetworkService _networkService;
    private readonly IWallboxService _wallboxService;
    private readonly IMapper _mapper;
    private readonly IEvseService _evseService;

    public OfflineEditService(INetworkService networkService, IWallboxService wallboxService, IMapper mapper,
        IEvseService evseService)
    {
        _networkService = networkService;
        _wallboxService = wallboxService;
        _mapper = mapper;
        _evseService = evseService;
    }

    public async Task UpdateTbFromLocalNetworks()
    {
        var networks = await _networkService.GetAllLocalNetworkRegistryToUpload();
        List<NetworkRegistryToUploadDto> networksToUpload = new();
        // Example: records (Uid x, 10:00), (x, 10:05) and (y, 09:00) leave (x, 10:05) and (y,
        // 09:00); OrderByDescending is stable, so among equal Updated values the earliest in
        // source order wins.
        var duplicatedFaults = networks.GroupBy(x => x.Uid);
        foreach (IGrouping<string, NetworkRegistryToUploadDto> dupFault in duplicatedFaults)
        {
            networksToUpload.Add(dupFault.OrderByDescending(x => x.Updated).First());
        }

        foreach (NetworkRegistryToUploadDto networkRegistryToUploadDto in networksToUpload)
        {
            // A null result skips the record; this method does not touch it further.
            var network = await _networkService.GetNetworkByUid(networkRegistryToUploadDto.Uid);
            if (network != null)
            {
                var networkDataToUploadDto = new NetworkDataToUploadDto
                {
                    NetworkRegistryToUploadDto = networkRegistryToUploadDto
                };

                // The whole latest registry record is passed on, and UpdateNetworkAsync decides
                // what to apply.
                await _networkService.UpdateNetworkAsync(network, networkDataToUploadDto);
            }
        }
    }

    public async Task UpdateTbFromLocalWallboxes()
    {
        var networkToSend = await _wallboxService.GetAllLocalWallboxesToUpload();

        List<WallboxToUploadDto> wallboxesToSend = new List<WallboxToUploadDto>();
        // Same newest-per-key reduction as for networks, keyed by serial number instead.
        var duplicatedFaults = networkToSend.GroupBy(x => x.SerialNumber);
        foreach (IGrouping<string, WallboxToUploadDto> dupFault in duplicatedFaults)
        {
            wallboxesToSend.Add(dupFault.OrderByDescending(x => x.Updated).First());
        }

        foreach (WallboxToUploadDto wallboxToUploadDto in wallboxesToSend)
        {
            var wallbox = await _evseService.GetEvseBySerialNumberAsync(wallboxToUploadDto.SerialNumber, true);
            if (wallbox != null)
            {
                var newWallbox = _mapper.Map<WallboxToUpload>(wallboxToUploadDto);
                // Attributes are copied only when the offline edit is strictly newer than the
                // stored one; an equal or older timestamp leaves them unchanged.
                if (newWallbox.Updated > wallbox.WallboxAttribute.Updated)
                {
                    // The stored stamp becomes the current UTC time, not the edit's own Updated
                    // value.
                    wallbox.WallboxAttribute.Updated = DateTime.UtcNow;
                    wallbox.WallboxAttribute.SCCLimit = newWallbox.SCCLimit;
                    wallbox.WallboxAttribute.Autostart = newWallbox.Autostart;
                    wallbox.WallboxAttribute.Scheduling = newWallbox.Scheduling;
                    wallbox.WallboxAttribute.ThreePhaseAutoSwitchOn = newWallbox.ThreePhaseAutoSwitchOn;
                    wallbox.WallboxAttribute.SupplyGridCurrentExtendedRangeSensorOn = newWallbox.SupplyGridCurrentExtendedRangeSensorOn;
                    // Schedules are stored locally as JSON text and become a list of ScheduleDto
                    // here; no schedules are stored as null, not as "[]".
                    wallbox.WallboxAttribute.Schedules = newWallbox.Schedules is null
                        ? new List<ScheduleDto>()
                        : JsonHelper.Deserialize<List<ScheduleDto>>(newWallbox.Schedules);
                    wallbox.WallboxAttribute.DryContact = newWallbox.DryContact;
                }
                // Runs for every matched wallbox, even when the timestamp check copied nothing.
                await _wallboxService.UpdateWallboxAsync(wallbox);
            }
        }
    }

    public async Task UpdateTbFromAllLocal()
    {
        await UpdateTbFromLocalNetworks();
        await UpdateTbFromLocalWallboxes();
    }

    public async Task<bool> HasPendingNetworkUpdates()
    {
        // True when at least one network record is queued, counted before any deduplication.
        return (await _networkService.GetAllLocalNetworkRegistryToUpload()).SafeAny();
    }

    public async Task<bool> HasPendingWallboxesUpdates()
    {
        return (await _wallboxService.GetAllLocalWallboxesToUpload()).SafeAny();
    }
}
