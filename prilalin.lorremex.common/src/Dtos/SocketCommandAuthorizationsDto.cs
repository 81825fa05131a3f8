/*
 * Groups the remote commands a socket currently permits: an available-charge authorization, eco
 * commands, device-start configuration commands and a flag for changing the SCC limit.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace prilalin.lorremex.common.Dtos;

public partial class SocketCommandAuthorizationsDto : ObservableObject
{
    [ObservableProperty]
    RemoteCommandAuthorization _availableChargeCommand;
    [ObservableProperty]
    EcoCommandsDto _ecoCommands;
    [ObservableProperty]
    DeviceStartConfigurationCommandsDto _deviceStartConfigurationCommands;
    [ObservableProperty]
    bool _canChangeSccLimit;
}
