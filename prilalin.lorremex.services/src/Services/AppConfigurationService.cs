/*
 * Serves app-wide configuration and decides whether an update prompt or an informational popup
 * applies. GetAsync reads the configuration from the local repository while disconnected and from
 * the API otherwise, and maps either result to AppConfigurationDto. Both public methods fetch
 * through it on every call, with no caching. CanShowInfo picks the popup entry for the current
 * language. It shows a recurrent popup whenever now lies in its window, and any other popup once
 * per key, remembered in preferences.
 */
using AutoMapper;
using prilalin.lorremex.common;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Models;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.Resources;

namespace prilalin.lorremex.services.Services;

public class AppConfigurationService : IAppConfigurationService
{
    private readonly IAppConfigurationRepository _appConfigurationRepository;
    private readonly IAppConfigurationApiResource _appConfigurationApiResource;
    private readonly IMapper _mapper;
    private readonly IConnectionService _connectionService;
    private readonly ILanguageService _languageService;
    private readonly IPreferences _preferences;

    public AppConfigurationService(IAppConfigurationRepository appConfigurationRepository, IMapper mapper,
        IConnectionService connectionService, ILanguageService languageService,
        IAppConfigurationApiResource appConfigurationApiResource, IPreferences preferences)
    {
        _appConfigurationRepository = appConfigurationRepository;
        _mapper = mapper;
        _connectionService = connectionService;
        _languageService = languageService;
        _appConfigurationApiResource = appConfigurationApiResource;
        _preferences = preferences;
    }

    public async Task<bool> AppVersionIsOld(string myVersion)
    {
        var appConfiguration = await GetAsync();

        var isOlder = IsOlder(myVersion, appConfiguration.AppVersion);
        return isOlder;
    }

    public async Task<(bool show, PopupInfoWithTiming? popupInfo)> CanShowInfo()
    {
        var popupInfo = await GetLocalizedPopupInfoAsync();
        if (popupInfo == null)
        {
            return (false, null);
        }

        var now = DateTime.UtcNow;
        // Both bounds are inclusive and are compared against UTC now, so the Timing values must be
        // UTC for the window to line up.
        var isInTimeFrame = popupInfo.Timing.ValidFrom <= now && now <= popupInfo.Timing.ValidTo;

        if (popupInfo.Timing.Recurrent)
        {
            return isInTimeFrame
                ? (true, popupInfo)
                : (false, null);
        }

        // Only the key of the last one-off popup shown is stored, so keys A, then B, then A again
        // each show: B overwrites A, and A no longer matches.
        var viewedPopupInfo = _preferences.Get(PrilalinSettings.ViewedPopupInfo, string.Empty);
        if (string.IsNullOrEmpty(viewedPopupInfo))
        {
            _preferences.Set(PrilalinSettings.ViewedPopupInfo, popupInfo.Timing.Key);

            return (true, popupInfo);
        }

        if (viewedPopupInfo == popupInfo.Timing.Key)
        {
            return (false, null);
        }

        _preferences.Set(PrilalinSettings.ViewedPopupInfo, popupInfo.Timing.Key);

        return (true, popupInfo);
    }

    private async Task<AppConfigurationDto> GetAsync()
    {
        if (_connectionService.IsDisconnected())
        {
            // Offline, the configuration is the locally stored record with id 1; a missing record
            // throws instead of returning null.
            var appConfiguration = await _appConfigurationRepository.GetAsync(1);
            if (appConfiguration == null) throw new Exception("Cannot find app configuration locally");

            return _mapper.Map<AppConfigurationDto>(appConfiguration);
        }
        else
        {
            var appConfiguration = await _appConfigurationApiResource.GetAppConfiguration();
            
            return _mapper.Map<AppConfigurationDto>(appConfiguration);
        }
    }

    private async Task<PopupInfoWithTiming?> GetLocalizedPopupInfoAsync()
    {
        var currentLanguage = await _languageService.GetCurrentLanguage();

        var appConfiguration = await GetAsync();
        if (appConfiguration.PopupInfo == null)
        {
            return null;
        }

        // SingleOrDefault returns null when no entry matches the language's ISO code and throws if
        // two entries share it.
        var popupInfo = appConfiguration.PopupInfo.Infos.SingleOrDefault(s => s.Culture == currentLanguage.LanguageIso);
        if (popupInfo == null)
        {
            return null;
        }

        return new PopupInfoWithTiming(popupInfo, appConfiguration.PopupInfo.Timing);
    }

    /// <summary>
    /// Both strings need at least three dot-separated integer parts. Fewer parts throw
    /// IndexOutOfRangeException and non-numeric parts throw FormatException, while parts beyond the
    /// third are ignored.
    /// </summary>
    private static bool IsOlder(string localVersion, string remoteVersion)
    {
        var local = localVersion.Split(".");
        var localMajor = Int32.Parse(local[0]);
        var localMinor = Int32.Parse(local[1]);
        var localRevision = Int32.Parse(local[2]);

        var remote = remoteVersion.Split(".");
        var remoteMajor = Int32.Parse(remote[0]);
        var remoteMinor = Int32.Parse(remote[1]);
        var remoteRevision = Int32.Parse(remote[2]);

        // Compares major, then minor, then revision. Local 1.4.9 against remote 1.5.0 has equal
        // majors and 4 < 5, so the result is true. Local 2.0.0 against 1.9.9 falls through to
        // false, as do equal versions.
        if (localMajor < remoteMajor)
            return true;

        if (localMajor == remoteMajor)
        {
            if (localMinor < remoteMinor)
                return true;

            if (localMinor == remoteMinor && localRevision < remoteRevision)
                return true;
        }

        return false;
    }
}
