/*
 * Declares asynchronous favourites lookups: one keyed by an email string, and two that take a
 * sequence of wallbox DTOs and return lists of per-entry info.
 */
using prilalin.lorremex.common.Dtos;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    public interface IFavoritesService
    {
        Task<IList<FavoritesDto>> GetFavourites(string email);

        Task<IList<FavoriteWallboxDto>> GetFavouritesWbInfo(IEnumerable<IWallboxDto> wbs);

        Task<IList<FavoriteEvseDto>> GetFavouritesEvseInfo(IEnumerable<IWallboxDto> wbs);
    }
}
