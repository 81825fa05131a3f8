/*
 * Immutable record describing an OTA package: byte size, labels, version and checksum details.
 */
using System;

namespace prilalin.lorremex.services.ApiContracts;

public record OtaPackageInfoContract(uint SizeInBytes, string Tag, string Title, string Version, string Checksum, string ChecksumAlgorithm);
