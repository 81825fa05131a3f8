/*
 * Holds a charger's remote command and remote configuration permissions plus a session id as
 * observable properties, so bound views see each change. RemoteConfigurationAuthorization groups
 * the per-setting flags and nests the eco permissions.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace prilalin.lorremex.common.Dtos;

public partial class ChargerAuthorizationDto : ObservableObject
{
    /// <summary>
    /// The nested configuration object is created rather than left null, the command value is
    /// Nothing and the session id is 0. Its EcoAuthorization stays null.
    /// </summary>
    public static ChargerAuthorizationDto BuildEmpty() => new ChargerAuthorizationDto()
    {
        RemoteConfigurationAuthorization = new RemoteConfigurationAuthorization(),
        RemoteCommandAuthorization = RemoteCommandAuthorization.Nothing,
        SessionId = 0
    };

    [ObservableProperty]
    private RemoteCommandAuthorization _remoteCommandAuthorization;

    [ObservableProperty]
    private RemoteConfigurationAuthorization _remoteConfigurationAuthorization;

    [ObservableProperty]
    private long _sessionId;
}

public partial class RemoteConfigurationAuthorization : ObservableObject
{
    [ObservableProperty]
    private bool _changeSccLimitAuthorization;

    [ObservableProperty]
    private bool _changeSchedulingAuthorization;

    [ObservableProperty]
    private bool _changeAutostartAuthorization;

    [ObservableProperty]
    private EcoAuthorizationDto _ecoAuthorization;
}
