/*
 * Registers AutoMapper maps between device profile DTOs, the repository DeviceProfile model and
 * the API contract.
 */
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.repositories.Models;
using prilalin.lorremex.services.ApiContracts;

namespace prilalin.lorremex.services.AutoMapper;

public class DeviceProfileProfile : Profile
{

    public DeviceProfileProfile()
    {
        // The DTO's Id fills EntityId, so the model's own Id is never set from the DTO.
        CreateMap<DeviceProfileDto, DeviceProfile>().ForMember(d => d.Id, opt => opt.Ignore())
            .ForMember(d => d.EntityId, opt => opt.MapFrom(o => o.Id)).ReverseMap();
        CreateMap<DeviceProfileContract, DeviceProfileDto>();
    }
}
