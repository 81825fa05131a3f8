/*
 * Turns lists of charge transactions into CSV files returned as byte arrays, with one layout for a
 * single wallbox and one that spans a network. Each public method opens a memory stream and wraps
 * it in a stream writer and a CsvHelper writer. It then registers a class map built from the
 * location info, projects every transaction into a row DTO, flushes and copies the stream out.
 * GetAuthStatus is shared by both layouts and picks the text shown in the authentication column.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CsvHelper;
using prilalin.lorremex.common;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.services.Services
{
    public class ReportService : IReportService
    {
        /// <summary>
        /// Builds the per-wallbox CSV in memory; the record values are formatted with
        /// PrilalinSettings.CurrentCulture, while the writer itself uses the invariant culture.
        /// </summary>
        public async Task<byte[]> GenerateWallboxReportFromRechargeSessions(List<ChargesTransactionDto> transactions,
            string wallboxName, string serialNumber, List<(string, string)> locInfo)
        {
            await using var ms = new MemoryStream();
            await using var streamWriter = new StreamWriter(ms);
            await using var csvWriter = new CsvWriter(streamWriter, CultureInfo.InvariantCulture, false);
            // The map is registered before any record is written, so the rows below are laid out
            // by this map, which is built from locInfo.
            csvWriter.Context.RegisterClassMap(new ReportWallboxCsvMap(locInfo));
            // The projection is lazy and runs while the records are written. For each row, a blank
            // EvseName or SerialNumber falls back to the wallboxName or serialNumber argument, and
            // a null EndDate stays null.
            await csvWriter.WriteRecordsAsync(transactions.Select(s => new ReportWallboxDto()
            {
                StartDate = s.StartDate.ToString(PrilalinSettings.CurrentCulture),
                EndDate = s.EndDate?.ToString(PrilalinSettings.CurrentCulture),
                WallboxName = !string.IsNullOrWhiteSpace(s.EvseName) ? s.EvseName : wallboxName,
                SerialNumber = !string.IsNullOrWhiteSpace(s.SerialNumber) ? s.SerialNumber : serialNumber,
                AuthenticationStatusString = GetAuthStatus(s),
                Duration = s.Duration,
                ChargeTime = s.ChargeTime,
                TotEnergyInKwh = s.TotEnergyInKwh.ToString(PrilalinSettings.CurrentCulture),
            }));
            // ToArray is read before the writers are disposed, so their buffers are pushed into ms
            // first.
            await csvWriter.FlushAsync();
            return ms.ToArray();
        }

        /// <summary>
        /// Network-wide variant: unlike the wallbox report, the writer uses
        /// PrilalinSettings.CurrentCulture, and missing names or serial numbers become empty
        /// strings.
        /// </summary>
        public async Task<byte[]> GenerateReportFromRechargeSessions(List<ChargesTransactionDto> transactions,
            List<(string, string)> locInfo)
        {
            await using var ms = new MemoryStream();
            await using var streamWriter = new StreamWriter(ms);
            await using var csvWriter = new CsvWriter(streamWriter, PrilalinSettings.CurrentCulture, false);
            csvWriter.Context.RegisterClassMap(new ReportCsvMap(locInfo));
            await csvWriter.WriteRecordsAsync(transactions.Select(s => new ReportDto()
            {
                StartDate = s.StartDate.ToString(PrilalinSettings.CurrentCulture),
                EndDate = s.EndDate?.ToString(PrilalinSettings.CurrentCulture),
                NetworkName  = s.NetworkName,
                WallboxName = !string.IsNullOrWhiteSpace(s.EvseName) ? s.EvseName : string.Empty,
                SerialNumber = !string.IsNullOrWhiteSpace(s.SerialNumber) ? s.SerialNumber : string.Empty,
                AuthenticationStatusString = GetAuthStatus(s),
                Duration = s.Duration,
                ChargeTime = s.ChargeTime,
                TotEnergyInKwh = s.TotEnergyInKwh.ToString(PrilalinSettings.CurrentCulture),
            }));
            // Flushing before ToArray moves the buffered rows into ms; without it the returned
            // array could be short or empty.
            await csvWriter.FlushAsync();
            return ms.ToArray();
        }

        /// <summary>
        /// Checks run in order. Rfid returns the auth text. App returns User only when IsAdmin is
        /// true and User is non-blank, otherwise the auth text. The four listed session types also
        /// return the auth text, and only any other session type yields SessionTypeString. Example:
        /// App with IsAdmin null and User "a" gives AuthenticationStatusString. Any exception falls
        /// back to the auth text.
        /// </summary>
        private static string GetAuthStatus(ChargesTransactionDto val)
        {
            try
            {
                if (val.AuthenticationStatus == AuthenticationStatus.Rfid)
                    return val.AuthenticationStatusString;

                if (val.AuthenticationStatus == AuthenticationStatus.App)
                    return val.IsAdmin is true && !string.IsNullOrWhiteSpace(val.User)
                        ? val.User!
                        : val.AuthenticationStatusString;

                if (val.SessionType is SessionType.LocalAuthorization or SessionType.RemoteStart)
                    return val.AuthenticationStatusString;
                if (val.SessionType is SessionType.Cable or SessionType.GreenPlug)
                    return val.AuthenticationStatusString;
                return val.SessionTypeString;
            }
            catch
            {
                return val.AuthenticationStatusString;
            }
        }

    }
}
