/*
 * Groups the chargers of one device profile listed for update with the STM and ESP32 versions
 * assigned to them. Only IsAlreadyDownloaded is observable: its generated property raises change
 * notifications.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;


namespace prilalin.lorremex.common.Dtos
{
    public partial class DevicesUpdatesDto : ObservableObject
    {
        public string DeviceProfileId { get; set; }
        public string DeviceProfileName { get; set; }
        public IEnumerable<DeviceVersionDto> WallboxesToUpdate { get; set; }
        public string AssignedStmVersion { get; set; }
        public string AssignedEsp32Version { get; set; }
        public long Dimension { get; set; }

        [ObservableProperty]
        private bool _isAlreadyDownloaded;

    }
}
