/*
 * Collects eco feature flags and a smart tariff battery status as observable properties, so bound
 * views are notified of each change. It sits inside the remote configuration permissions.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using prilalin.lorremex.common.Dtos.Types;

namespace prilalin.lorremex.common.Dtos;

public partial class EcoAuthorizationDto : ObservableObject
{
    [ObservableProperty]
    private bool _changeAutostartAuthorization;

    [ObservableProperty]
    private bool _ecoIsSupported;

    [ObservableProperty]
    private bool _ecoIsAvailable;

    [ObservableProperty]
    private bool _ecoIsVisible;

    [ObservableProperty]
    private bool _networkEcoIsEnabled;

    [ObservableProperty]
    private SmartTariffStatusResponseContract _smartTariffBatteryStatus;
}
