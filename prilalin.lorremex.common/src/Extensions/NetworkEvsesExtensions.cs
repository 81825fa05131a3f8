using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.common.Extensions;

public static class NetworkEvsesExtensions
{
    /// <summary>
    /// New entries with new charger lists, so replacing or filtering a copy's list leaves the
    /// source untouched; the network and charger objects themselves are shared.
    /// </summary>
    public static List<NetworkEvsesDto> DeepClone(this List<NetworkEvsesDto> source) =>
        source.Select(x => new NetworkEvsesDto { Network = x.Network, Evses = x.Evses?.ToList() }).ToList();
}
