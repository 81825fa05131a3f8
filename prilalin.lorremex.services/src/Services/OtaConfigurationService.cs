/*
 * Supplies the OTA configuration. It reads it from the local repository when the connection
 * service reports a disconnection, and otherwise from the API; both paths map to
 * OtaConfigurationDto. Firmware counts as obsolete when its profile, ESP version and STM version
 * together match one entry in the configuration's OTA list. The async methods fetch the
 * configuration on every call, and the synchronous overload takes a DTO already fetched, so one
 * fetch can serve several checks.
 */
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Models;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.Resources;

namespace prilalin.lorremex.services.Services;

public class OtaConfigurationService : IOtaConfigurationService
{
    private readonly IConnectionService _connectionService;
    private readonly IOtaConfigurationRepository _otaConfigurationRepository;
    private readonly IOtaConfigurationApiResource _otaConfigurationApiResource;
    private readonly IMapper _mapper;

    public OtaConfigurationService(IConnectionService connectionService, IOtaConfigurationRepository otaConfigurationRepository, IOtaConfigurationApiResource otaConfigurationApiResource, IMapper mapper)
    {
        _connectionService = connectionService;
        _otaConfigurationRepository = otaConfigurationRepository;
        _otaConfigurationApiResource = otaConfigurationApiResource;
        _mapper = mapper;
    }

    public async Task<bool> IsFirmwareObsolete(string? deviceProfileName, string? espVersion, string? stmVersion)
    {
        var otaConfigurationContract = await GetAsync();
        return IsObsolete(otaConfigurationContract.Otas, deviceProfileName, espVersion, stmVersion); 
    }

    public bool IsFirmwareObsolete(OtaConfigurationDto otaConfigurationDto,string? deviceProfileName, string? espVersion, string? stmVersion)
    {
        return IsObsolete(otaConfigurationDto.Otas, deviceProfileName, espVersion, stmVersion);
    }

    public async Task<bool> IsLinux(string? deviceProfile)
    {
        var otaConfigurationContract = await GetAsync();
        // Uses the collection's own Contains, not the case-insensitive comparison applied in
        // IsObsolete.
        return otaConfigurationContract.LinuxProfiles.Contains(deviceProfile);
    }

    public async Task<OtaConfigurationDto> GetAsync()
    {
        if (_connectionService.IsDisconnected())
        {
            // Offline, the configuration is read from the fixed record id 1; if that record is
            // missing, an exception is thrown, since there is no fallback.
            var otaConfigurationEntity = await _otaConfigurationRepository.GetAsync(1);
           if (otaConfigurationEntity == null)
            {
                throw new Exception("Cannot find ota configuration locally");
            }
            return _mapper.Map<OtaConfigurationDto>(otaConfigurationEntity);
        }

        // Online, the API result is mapped and returned, and this method does not store it
        // locally.
        var otaConfigurationContract = await _otaConfigurationApiResource.GetOtaConfiguration();
        return _mapper.Map<OtaConfigurationDto>(otaConfigurationContract);
    }

    private static bool IsObsolete(OtaDto[] otaConfigurationOtas, string? deviceProfileName, string? espVersion, string? stmVersion)
    {
        // All three fields must match the same entry. Example: entry ("WB1", "1.2", "3.4") matches
        // ("wb1", "1.2", "3.4") but not ("wb1", "1.2", "3.5"). A null argument never equals a
        // string, so it gives false for that entry.
        return otaConfigurationOtas.Any(x => x.DeviceProfile.Equals(deviceProfileName, StringComparison.InvariantCultureIgnoreCase) &&
                                             x.VersionEsp.Equals(espVersion, StringComparison.InvariantCultureIgnoreCase) &&
                                             x.VersionStm.Equals(stmVersion, StringComparison.InvariantCultureIgnoreCase));
    }
}
