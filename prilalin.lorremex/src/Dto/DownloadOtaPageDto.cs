/*
 * Carries the device update list to the OTA download page; the private constructor makes Create
 * the only way to build it.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

public class DownloadOtaPageDto
{
    public IEnumerable<DevicesUpdatesDto> DevicesUpdatesDtos { get; set; }

    private DownloadOtaPageDto()
    {
    }

    public static DownloadOtaPageDto Create(IEnumerable<DevicesUpdatesDto> devicesUpdatesDtos)
    {
        return new DownloadOtaPageDto { DevicesUpdatesDtos = devicesUpdatesDtos };
    }
}
