/*
 * Defines a per-wallbox report row, matching ReportDto without a network column, and a CsvHelper
 * map that names its columns from supplied key/text pairs.
 */
using CsvHelper.Configuration;
using System.Linq;
using System;
using System.Collections.Generic;
using CsvHelper;
using System.Data.SqlTypes;

namespace prilalin.lorremex.common.Dtos;

/// <summary>
/// Duration and ChargeTime are TimeSpan values, so CsvHelper's TimeSpan conversion formats and
/// parses them, while the dates and the energy value stay plain strings.
/// </summary>
public class ReportWallboxDto
{
    public string StartDate { get; set; }
    public string EndDate { get; set; }
    public string WallboxName { get; set; }
    public string SerialNumber { get; set; }
    public string AuthenticationStatusString { get; set; }
    public TimeSpan Duration { get; set; }
    public TimeSpan ChargeTime { get; set; }
    public string TotEnergyInKwh { get; set; }
}

public class ReportWallboxCsvMap : ClassMap<ReportWallboxDto>
{
    /// <summary>
    /// This needs the same keys as ReportCsvMap minus NetworkName. An extra NetworkName pair is ignored,
    /// but a missing or duplicated key throws.
    /// </summary>
    public ReportWallboxCsvMap(List<(string, string)> locInfo)
    {
        // Keys match with case-sensitive string equality, and all eight lookups finish before any
        // mapping starts.
        string startDate = locInfo.Single(s => s.Item1 == "StartDate").Item2;
        string endDate = locInfo.Single(s => s.Item1 == "EndDate").Item2;
        string wallboxName = locInfo.Single(s => s.Item1 == "WallboxName").Item2;
        string serialNumber = locInfo.Single(s => s.Item1 == "SerialNumber").Item2;
        string authenticationStatusString = locInfo.Single(s => s.Item1 == "AuthenticationStatusString").Item2;
        string duration = locInfo.Single(s => s.Item1 == "Duration").Item2;
        string chargeTime = locInfo.Single(s => s.Item1 == "ChargeTime").Item2;
        string totEnergyInKwh = locInfo.Single(s => s.Item1 == "TotEnergyInKwh").Item2;

        // Each property binds to the header text from its pair's second item; under CsvHelper's
        // default configuration, reading a CSV that lacks one of these headers fails header
        // validation.
        Map(m => m.StartDate).Name(startDate);
        Map(m => m.EndDate).Name(endDate);
        Map(m => m.WallboxName).Name(wallboxName);
        Map(m => m.SerialNumber).Name(serialNumber);
        Map(m => m.AuthenticationStatusString).Name(authenticationStatusString);
        Map(m => m.Duration).Name(duration);
        Map(m => m.ChargeTime).Name(chargeTime);
        Map(m => m.TotEnergyInKwh).Name(totEnergyInKwh);
    }
}
