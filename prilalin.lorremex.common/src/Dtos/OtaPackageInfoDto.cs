/*
 * Describes an OTA package; the required members must be set in the object initializer, while
 * SizeInBytes defaults to zero.
 */
using System;

namespace prilalin.lorremex.common.Dtos;

public class OtaPackageInfoDto
{
    public uint SizeInBytes { get; set; }
    public required string Tag { get; set; } = default!;
    public required string Title { get; set; } = default!;
    public required string Version { get; set; } = default!;
    public required string Checksum { get; set; } = default!;
    public required string ChecksumAlgorithm { get; set; } = default!;
}
