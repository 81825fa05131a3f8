/*
 * Models one wallbox as a set of observable properties, where CommunityToolkit source generators
 * build the public properties and change notifications from the private fields. The interface adds
 * default methods for tokens, schedules and OTA data, and these can be reached only through an
 * IWallboxDto reference. Product is worked out from the WallboxType code, and ProductFamily is
 * worked out from Product, so setting WallboxType drives both. The serial-number constructor sets
 * WallboxType through DeviceProfileHelper. ProductionDate and WallboxFirmware are worked out on
 * each read rather than stored.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Helpers;

namespace prilalin.lorremex.common.Dtos
{
    public interface IWallboxDto
    {
        public string Id { get; set; }
        public string SerialNumber { get; set; }
        public bool PendingUpdate { get; set; }
        public string WallboxType { get; set; }
        public IWallboxAttributeDto WallboxAttribute { get; set; }
        public string Puk { get; set; }
        public string WifiPassword { get; set; }
        public bool WizardIsInEditMode { get; set; }
        public bool WizardCompleted { get; set; }
        public string DeviceProfileId { get; set; }
        public bool ManualInsertWifiCredential { get; set; }
        public IEnumerable<SocketTokenDto> ThingsBoardTokens { get; set; }
        public ProductFamilies ProductFamily { get; }
        public Products Product { get; }
        public string WallboxFirmware { get; }
        public string ProductionDate { get; }

        IWallboxDto CreateDeepCopy();

        public void SetThingsboardTokens(IEnumerable<SocketTokenDto> deviceTokens)
        {
            ThingsBoardTokens = deviceTokens;
        }

        /// <summary>
        /// Reads the first token; an empty sequence makes ElementAt throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string GetPrimaryThingsBoardToken()
        {
            return ThingsBoardTokens.ElementAt(0).Token;
        }

        /// <summary>
        /// Needs at least two tokens; with only one, ElementAt(1) throws.
        /// </summary>
        public string GetSecondaryThingsBoardToken()
        {
            return ThingsBoardTokens.ElementAt(1).Token;
        }

        /// <summary>
        /// Builds a new ScheduleDto for the day and copies the six start/end slots from the stored
        /// entry, so changes to the result leave WallboxAttribute.Schedules as it was. When no
        /// entry matches the day, only Day is set and the slots stay at their defaults.
        /// </summary>
        public ScheduleDto GetLocalSchedule(DayOfWeek day)
        {
            var schedule = WallboxAttribute.Schedules.FirstOrDefault(d => d.Day == day);
            var result = new ScheduleDto { Day = day };
            if (schedule != null)
            {
                result.Start1 = schedule.Start1 == null ? null : schedule.Start1.Value;
                result.Start2 = schedule.Start2 == null ? null : schedule.Start2.Value;
                result.Start3 = schedule.Start3 == null ? null : schedule.Start3.Value;
                result.End1 = schedule.End1 == null ? null :  schedule.End1.Value;
                result.End2 = schedule.End2 == null ? null : schedule.End2.Value;
                result.End3 = schedule.End3 == null ? null :  schedule.End3.Value;
            }

            return result;
        }

        /// <summary>
        /// Maps WallboxType to DeviceProfile and the two firmware versions from WallboxAttribute,
        /// which must be non-null here.
        /// </summary>
        public OtaDto GetOtaDto()
        {
            return new OtaDto()
            {
                DeviceProfile = WallboxType,
                VersionEsp = WallboxAttribute.ESP32,
                VersionStm = WallboxAttribute.StmVersion
            };
        }
    }

    public partial class WallboxDto : ObservableObject, IWallboxDto
    {
        [ObservableProperty]
        private string id;
        [ObservableProperty]
        private string serialNumber;
        [ObservableProperty]
        private bool pendingUpdate;
        /// <summary>
        /// Product is computed from this field, so a change here must also raise PropertyChanged
        /// for Product so bindings refresh.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Product))]
        private string wallboxType;
        [ObservableProperty]
        private IWallboxAttributeDto wallboxAttribute;
        [ObservableProperty]
        private string puk;
        [ObservableProperty]
        private string wifiPassword;
        [ObservableProperty]
        private bool wizardIsInEditMode;
        [ObservableProperty]
        private bool wizardCompleted;
        [ObservableProperty]
        private string deviceProfileId;
        [ObservableProperty]
        private bool manualInsertWifiCredential;
        [ObservableProperty]
        private IEnumerable<SocketTokenDto> thingsBoardTokens;

        public WallboxDto()
        {
        }

        /// <summary>
        /// The serial must have at least 6 characters before it is used to set WallboxType;
        /// otherwise WallboxType stays null and Product reports Unknown.
        /// </summary>
        public WallboxDto(string serialNumber, string puk, EVSEOperationgMode wallboxOperatingMode)
        {
            SerialNumber = serialNumber;
            Puk = puk;
            
            if (!string.IsNullOrEmpty(serialNumber) && serialNumber.Length >= 6)
            {
                WallboxType = DeviceProfileHelper.GetNameBySerialNumber(serialNumber);
            }
            
            // Always creates a fresh attribute object holding only the operating mode, so the
            // other attribute values start at their defaults.
            WallboxAttribute = new WallboxAttributeDto { OperationgMode = wallboxOperatingMode };
        }

        /// <summary>
        /// MemberwiseClone copies every field shallowly, so the copy shares the same
        /// ThingsBoardTokens sequence. Only WallboxAttribute is swapped for its own deep copy, so
        /// edits to the copy's attributes leave the source unchanged.
        /// </summary>
        public IWallboxDto CreateDeepCopy()
        {
            var result = (IWallboxDto)this.MemberwiseClone();
            result.WallboxAttribute = WallboxAttribute.CreateDeepCopy();
            return result;
        }

        public string ProductionDate
        {
            get
            {
                // Returns "na" when the serial is null, shorter than 2 characters, or its first
                // two characters are not an integer.
                if (SerialNumber == null || SerialNumber.Length < 2)
                    return "na";

                var year = 0;
                var converted = int.TryParse(SerialNumber.Substring(0, 2), out year);
                if (!converted)
                    return "na";

                // InvariantCulture is read-only, so changing TwoDigitYearMax needs a writable
                // clone.
                CultureInfo cultureInfo = (CultureInfo)CultureInfo.InvariantCulture.Clone();
                // With a maximum of 2100, two-digit years map into 2001–2100. For example, "23"
                // becomes 2100 + 23 − 100 = 2023, while "00" becomes 2100.
                cultureInfo.DateTimeFormat.Calendar.TwoDigitYearMax = 2100;

                return CultureInfo.ReadOnly(cultureInfo).Calendar.ToFourDigitYear(year).ToString();
            }
        }

        public string WallboxFirmware
        {
            get
            {
                // Both the ESP32 and STM versions must be non-empty. If either is missing, the
                // result is an empty string, not a partial label.
                if (string.IsNullOrEmpty(this.WallboxAttribute?.ESP32) ||
                    string.IsNullOrEmpty(this.WallboxAttribute?.StmVersion))
                    return string.Empty;

                // For example, ESP32 "1.2" and StmVersion "3.4" give "ESP:1.2-STM:3.4".
                return "ESP:" + WallboxAttribute?.ESP32 + "-STM:" + WallboxAttribute?.StmVersion;
            }
        }

        public ProductFamilies ProductFamily 
        {
            get
            {
                // Merges the socket and tethered variants into one family, and any product with no
                // case here maps to Unknown.
                switch (Product)
                {
                    case Products.PrilalinBoxC:
                        return ProductFamilies.PrilalinBoxC;
                    case Products.PrilalinBoxMax:
                        return ProductFamilies.PrilalinBoxMax;
                    case Products.UrbanTethered:
                    case Products.UrbanSocket:
                        return ProductFamilies.Urban;
                    case Products.PrilalinBoxShareTethered:
                    case Products.PrilalinBoxShareSocket:
                        return ProductFamilies.PrilalinBoxShare;
                    case Products.PrilalinBoxHomeTethered:
                    case Products.PrilalinBoxHomeSocket:
                        return ProductFamilies.PrilalinBoxHome;
                    case Products.PrilalinBoxChargy:
                        return ProductFamilies.PrilalinBoxChargy;
                    default:
                        return ProductFamilies.Unknown;
                }
            }
        }
        public Products Product
        {
            get
            {
                // Matches the exact, case-sensitive type code; a null WallboxType or any unlisted
                // code falls to Unknown.
                switch (WallboxType)
                {
                    case "DB07":
                        return Products.PrilalinBoxC;
                    case "DM04":
                        return Products.PrilalinBoxMax;
                    case "DS02":
                        return Products.PrilalinBoxShareSocket;
                    case "DT02":
                        return Products.PrilalinBoxShareTethered;
                    case "DS01":
                        return Products.PrilalinBoxHomeSocket;
                    case "DT01":
                        return Products.PrilalinBoxHomeTethered;
                    case "CH01":
                        return Products.PrilalinBoxChargy;
                    case "US01":
                        return Products.UrbanSocket;
                    case "UT01":
                        return Products.UrbanTethered;
                    default:
                        return Products.Unknown;
                }
            }
        }

        public override string ToString()
        {
            // Falls back to an empty string when the serializer returns null.
            return JsonHelper.Serialize(this) ?? "";
        }
    }
}
