/*
 * Wallbox settings edited offline and kept for upload, keyed by serial number, with the last edit
 * time and the charging schedules.
 */
using prilalin.lorremex.common.BleModel;

namespace prilalin.lorremex.common.Dtos.OfflineEditDtos
{
    public class WallboxToUploadDto
    {
        public string SerialNumber { get; set; }

        public uint SCCLimit { get; set; }

        public DryContactModes DryContact { get; set; }

        public bool Autostart { get; set; }

        public bool Scheduling { get; set; }

        public bool ThreePhaseAutoSwitchOn { get; set; }

        public bool SupplyGridCurrentExtendedRangeSensorOn { get; set; }

        public DateTime Updated { get; set; }

        public IList<ScheduleDto> Schedules { get; set; }
    }
}
