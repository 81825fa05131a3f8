/*
 * Declares async lookups for the parameters to read or write in bulk, which an optional
 * ParametersSettings value can narrow to a subset.
 */
using prilalin.lorremex.common.Dtos;
using Plugin.BLE.Abstractions.Contracts;
using static vellevo.VelleVoEncoder;
using vellevo.Protocol;

namespace prilalin.lorremex.BLE
{
    public interface IBleParametersService
    {
        Task<IEnumerable<ParameterName>> GetMassiveReadableParameters(OtaDto dto, 
            bool isUrban, ParametersSettings? settings = null);

        Task<GetParametersResponse.ParameterItem[]> GetMassiveWritableParameters(IWallboxDto dto, ParametersSettings? settings = null);
    }
}
