using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.services.Extensions;

public static class WallboxExtension
{
    /// <summary>
    /// A wallbox managed through OCPP gets its firmware from the OCPP server, so the app must not
    /// update it on its own.
    /// </summary>
    public static void DisableAutomaticUpdateIfOcppEnabled(this IWallboxDto wallboxDto)
    {
        if (wallboxDto.WallboxAttribute.IsOcppMode)
            wallboxDto.WallboxAttribute.CanBeAutomaticallyUpdate = false;
    }
}
