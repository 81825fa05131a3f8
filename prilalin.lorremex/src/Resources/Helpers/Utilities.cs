/*
 * Supplies the labels for report fields: each entry pairs a ReportDto property name, taken through
 * the ChargesTransactionReportInformation alias, with its localized heading from Localizator.
 */
using ChargesTransactionReportInformation = prilalin.lorremex.common.Dtos.ReportDto;
using prilalin.lorremex.Localizations;

namespace prilalin.lorremex.Resources.Helpers;

public static class Utilities
{
    public static List<(string,string)> GetReportInfoLoc()
    {
        // nameof keeps each first item in step with property renames. The headings are read from
        // Localizator.Instance on every call, and the list keeps the order written here.
        return new List<(string, string)>
        {
            (nameof(ChargesTransactionReportInformation.StartDate), Localizator.Instance["ReportStartDate"]),
            (nameof(ChargesTransactionReportInformation.EndDate), Localizator.Instance["ReportEndDate"]),
            (nameof(ChargesTransactionReportInformation.NetworkName), Localizator.Instance["NetworkName1"]),
            (nameof(ChargesTransactionReportInformation.WallboxName), Localizator.Instance["ReportWallboxName"]),
            (nameof(ChargesTransactionReportInformation.SerialNumber), Localizator.Instance["ReportSerialNumber"]),
            (nameof(ChargesTransactionReportInformation.AuthenticationStatusString), Localizator.Instance["ReportAuthenticationStatusString"]),
            (nameof(ChargesTransactionReportInformation.Duration), Localizator.Instance["ReportDuration"]),
            (nameof(ChargesTransactionReportInformation.ChargeTime), Localizator.Instance["ReportChargeTime"]),
            (nameof(ChargesTransactionReportInformation.TotEnergyInKwh), Localizator.Instance["ReportTotEnergyInKwh"])
        };
    }
}
