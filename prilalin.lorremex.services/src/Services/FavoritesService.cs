/*
 * Builds the user's favourite charger list from the API when online and serves the last built list
 * from the cache repository, under the key "FavoritesList", when offline. Each online build gets
 * the favourite serial numbers, fetches those chargers for the given email, and marks each one's
 * pending firmware update before caching the result. The two info helpers map a given set of
 * wallboxes to favourite DTOs and set each IsFavorite flag from the local store.
 */
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.repositories.Cache;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.ApiContracts.Request;
using prilalin.lorremex.services.Resources;

namespace prilalin.lorremex.services.Services;

/// <summary>Servicio de favoritos.</summary>
public class FavoritesService : IFavoritesService
{
    private readonly IConnectionService _connectionService;
    private readonly ICacheRepository _cacheRepository;
    private readonly IOTAService _otaService;
    private readonly IWallboxService _wallboxService;
    private readonly IUserApiResource _userApiResource;
    private readonly IMapper _mapper;

    /// <summary>Constructor</summary>
    public FavoritesService(
        IConnectionService connectionService,
        ICacheRepository cacheRepository,
        IOTAService otaService,
        IWallboxService wallboxService,
        IMapper mapper, 
        IUserApiResource userApiResource)
    {
        _connectionService = connectionService;
        _cacheRepository = cacheRepository;
        _otaService = otaService;
        _wallboxService = wallboxService;
        _mapper = mapper;
        _userApiResource = userApiResource;
    }

    /// <summary>Get the list of favourite wallboxes</summary>
    /// <param name="email"></param>
    /// <returns>List of <see cref="FavoritesDto"/> objects</returns>
    public async Task<IList<FavoritesDto>> GetFavourites(string email)
    {
        // Offline reads never call the API; if nothing has been cached yet, this throws
        // MissingCacheException.
        if (_connectionService.IsDisconnected())
        {
            var favList = _cacheRepository.Get<IList<FavoritesDto>>("FavoritesList");
            if (favList == null) throw new MissingCacheException();

            return favList;
        }

        var myWbs = new List<FavoritesDto>();
        var completed = false;
        try
        {
            string[] serials = await _wallboxService.GetFavouritesSerialNumbers();

            if (!serials.Any())
            {
                // An empty serial list is returned and cached as an empty list, so a later offline
                // call returns an empty list instead of throwing.
                completed = true;
                return myWbs;
            }
        
            GetUserEvsesFilterRequest filter = new GetUserEvsesFilterRequest
            {
                SerialNumbers = serials
            };

            // The serial numbers filter the user's chargers down to the favourites only.
            IEnumerable<EvseWithNetworkContract> myEvses = await _userApiResource.GetUserEvses(email, filter);
            myWbs = _mapper.Map<List<FavoritesDto>>(myEvses);

            // Update checks run one at a time, with one awaited call per charger.
            foreach (var wallbox in myWbs)
            {
                wallbox.Wallbox.PendingUpdate = await _otaService.ThereIsWallboxUpdate(wallbox.Wallbox.SerialNumber);
            }

            completed = true;
            return myWbs;
        }
        finally
        {
            // Always runs, even when an exception is thrown. The cache is only updated when the
            // list was fully built; on failure the last cached list is kept and the exception
            // still propagates.
            if (completed)
                _cacheRepository.Add<IList<FavoritesDto>>("FavoritesList", myWbs);
        }
    }

    /// <summary>
    /// Get favourites wallbox info in <see cref="FavoriteWallboxDto"/> format
    /// </summary>
    /// <param name="wbs"></param>
    /// <returns></returns>
    public async Task<IList<FavoriteWallboxDto>> GetFavouritesWbInfo(IEnumerable<IWallboxDto> wbs)
    {
        // Input order is kept, and empty input returns an empty list. Each wallbox's favourite
        // flag is read from the local store, one awaited call at a time.
        var res = new List<FavoriteWallboxDto>();
        foreach (var wb in wbs)
        {
            FavoriteWallboxDto favWb = _mapper.Map<FavoriteWallboxDto>(wb);
            favWb.IsFavorite = await _wallboxService.IsFavoriteLocalWallboxAsync(wb.SerialNumber);
            res.Add(favWb);
        }

        return res;
    }

    /// <summary>
    /// Get favourites evse info in <see cref="FavoriteEvseDto"/> format
    /// </summary>
    /// <param name="wbs"></param>
    /// <returns></returns>
    public async Task<IList<FavoriteEvseDto>> GetFavouritesEvseInfo(IEnumerable<IWallboxDto> wbs)
    {
        // Same flow as GetFavouritesWbInfo, but mapped to FavoriteEvseDto.
        var res = new List<FavoriteEvseDto>();
        foreach (var wb in wbs)
        {
            FavoriteEvseDto favWb = _mapper.Map<FavoriteEvseDto>(wb);
            favWb.IsFavorite = await _wallboxService.IsFavoriteLocalWallboxAsync(wb.SerialNumber);
            res.Add(favWb);
        }

        return res;
    }
}
