/*
 * Defines a flat charging-session report row and a CsvHelper class map whose column headers come
 * from a caller-supplied list of key/text pairs. The map constructor looks up every header text
 * first, then binds each ReportDto property to that text.
 */
using CsvHelper.Configuration;
using System.Linq;
using System;
using System.Collections.Generic;
using CsvHelper;

namespace prilalin.lorremex.common.Dtos;

public class ReportDto
{
    public string StartDate { get; set; }
    public string EndDate { get; set; }
    public string WallboxName { get; set; }
    public string NetworkName { get; set; }
    public string SerialNumber { get; set; }
    public string AuthenticationStatusString { get; set; }
    public TimeSpan Duration { get; set; }
    public TimeSpan ChargeTime { get; set; }
    public string TotEnergyInKwh { get; set; }
}

public class ReportCsvMap : ClassMap<ReportDto>
{
    public ReportCsvMap(List<(string,string)> locInfo)
    {
        // Single throws InvalidOperationException when a key is absent or appears twice, and all
        // nine lookups run before any Map call, so a bad list fails before anything is registered.
        // Keys use exact, case-sensitive equality, and extra pairs are ignored.
        string startDate = locInfo.Single(s => s.Item1 == "StartDate").Item2;
        string endDate = locInfo.Single(s => s.Item1 == "EndDate").Item2;
        string networkName = locInfo.Single(s => s.Item1 == "NetworkName").Item2;
        string wallboxName = locInfo.Single(s => s.Item1 == "WallboxName").Item2;
        string serialNumber = locInfo.Single(s => s.Item1 == "SerialNumber").Item2;
        string authenticationStatusString = locInfo.Single(s => s.Item1 == "AuthenticationStatusString").Item2;
        string duration = locInfo.Single(s => s.Item1 == "Duration").Item2;
        string chargeTime = locInfo.Single(s => s.Item1 == "ChargeTime").Item2;
        string totEnergyInKwh = locInfo.Single(s => s.Item1 == "TotEnergyInKwh").Item2;

        // Each header is the pair's second item: ("Duration", "Time spent") names the Duration
        // column "Time spent".
        Map(m => m.StartDate).Name(startDate);
        Map(m => m.EndDate).Name(endDate);
        Map(m => m.NetworkName).Name(networkName);
        Map(m => m.WallboxName).Name(wallboxName);
        Map(m => m.SerialNumber).Name(serialNumber);
        Map(m => m.AuthenticationStatusString).Name(authenticationStatusString);
        Map(m => m.Duration).Name(duration);
        Map(m => m.ChargeTime).Name(chargeTime);
        Map(m => m.TotEnergyInKwh).Name(totEnergyInKwh);
    }
}
