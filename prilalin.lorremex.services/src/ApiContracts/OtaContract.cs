/*
 * Describes the OTA packages for one device profile, with separate STM and ESP details. Each
 * detail carries title, version, tag, TbId identifiers, data size and a checksum with the name of
 * its algorithm.
 */
using prilalin.lorremex.common.Dtos.Shared;

namespace prilalin.lorremex.services.ApiContracts
{
    public class OtaContract
    {
        #region Properties

        public string DeviceProfileId { get; set; }

        public string DeviceProfileName { get; set; }

        public OtaDetailContract Stm { get; set; }

        public OtaDetailContract Esp { get; set; }

        #endregion
    }

    public class OtaDetailContract
    {
        #region Properties

        public string Type { get; set; }

        public string Title { get; set; }

        public string Version { get; set; }

        public string Tag { get; set; }

        public TbId Id { get; set; }

        public TbId DeviceProfileId { get; set; }

        public long DataSize { get; set; }

        public string Checksum { get; set; }

        public string ChecksumAlgorithm { get; set; }

        #endregion
    }
}
