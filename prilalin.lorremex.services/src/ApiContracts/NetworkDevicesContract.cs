/*
 * Pairs a user's network with its device list. UserNetworkDevicesContract adds a second list,
 * UserDevices, alongside Devices.
 */
using System.Collections.Generic;

namespace prilalin.lorremex.services.ApiContracts
{
    public class NetworkDevicesContract
    {
        #region Properties

        public UserNetworkContract Network { get; set; }

        public IList<DeviceContract> Devices { get; set; }

        #endregion
    }

    public class UserNetworkDevicesContract : NetworkDevicesContract
    {
        public IList<DeviceContract> UserDevices { get; set; }
    }
}
