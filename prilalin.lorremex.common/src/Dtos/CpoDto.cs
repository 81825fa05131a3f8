/*
 * Describes an operator and its OTAs. GetOtaBySerial returns the first OTA whose DeviceProfile
 * equals the name derived from the serial number, or null if Otas is null or nothing matches.
 */
using System;
using System.Linq;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Helpers;
using prilalin.lorremex.common.Interfaces;

namespace prilalin.lorremex.common.Dtos
{
    public class CpoDto
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public OtaDto[] Otas { get; set; }
        public bool Visible { get; set; }

        public OtaDto? GetOtaBySerial(string serialNumber) =>
            Otas?.FirstOrDefault(x =>
                x.DeviceProfile.Equals(DeviceProfileHelper.GetNameBySerialNumber(serialNumber)));
    }
}
