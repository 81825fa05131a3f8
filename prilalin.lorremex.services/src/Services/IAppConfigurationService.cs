/*
 * Checks whether an app version is old, and whether to show info, returning a flag and optional
 * popup info as a tuple.
 */
namespace prilalin.lorremex.services.Services;

using common.Dtos;

public interface IAppConfigurationService
{
    Task<bool> AppVersionIsOld(string version);
    Task<(bool show, PopupInfoWithTiming? popupInfo)> CanShowInfo();
}
