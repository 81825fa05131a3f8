/*
 * Groups the authorizations for a socket's available-charge, eco and device start configuration
 * commands, plus whether its SccLimit may change.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class SocketCommandAuthorizationsContract
{
	public RemoteCommandAuthorizationContract AvailableChargeCommand { get; set; }

	public EcoCommandsContract EcoCommands { get; set; }

	public DeviceStartConfigurationCommandsContract DeviceStartConfigurationCommands { get; set; }

	public bool CanChangeSccLimit { get; set; }
}
