using prilalin.lorremex.common.Dtos.Shared;

namespace prilalin.lorremex.common.Responses;

/// <summary>
/// The firmware pair offered for one device profile: one package for each chip.
/// </summary>
public class Ota
{
    public string DeviceProfileId { get; set; }
    public string DeviceProfileName { get; set; }
    public OTAResponse Esp { get; set; }
    public OTAResponse Stm { get; set; }
}

/// <summary>
/// One firmware package, as the server describes it.
/// </summary>
public class OTAResponse
{
    public string Type { get; set; }
    public string Title { get; set; }
    public string Version { get; set; }
    public string Tag { get; set; }
    public TbId Id { get; set; }
    public TbId DeviceProfileId { get; set; }
    public long DataSize { get; set; }
    public string Checksum { get; set; }
    public string ChecksumAlgorithm { get; set; }
}
