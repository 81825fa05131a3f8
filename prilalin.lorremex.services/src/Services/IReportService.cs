/*
 * Declares two report builders that each return the report as a byte array. Both take a list of
 * ChargesTransactionDto and a list of title/description string pairs, and one also takes a wallbox
 * name and serial number.
 */
using prilalin.lorremex.common.Dtos;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    public interface IReportService
    {
        Task<byte[]> GenerateWallboxReportFromRechargeSessions(
            List<ChargesTransactionDto> transactions,
            string wallboxName,
            string serialNumber,
            List<(string Title, string Description)> locInfo);

        Task<byte[]> GenerateReportFromRechargeSessions(
            List<ChargesTransactionDto> transactions,
            List<(string Title, string Description)> locInfo);
    }
}
