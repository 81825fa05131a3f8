/*
 * Registers an AutoMapper mapping from a member contract to a member DTO, filling the nested
 * attribute and user DTOs explicitly rather than by matching property names.
 */
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.ApiContracts;
using AutoMapper;

namespace prilalin.lorremex.services.AutoMapper;

public partial class ContractProfile : Profile
{
    public ContractProfile()
    {
        #region Map to Dto
        // Null source collections stay null in the DTO instead of becoming empty collections.
        AllowNullCollections = true;
        AllowNullDestinationValues = true;

        // Location and LocationRadius are converted with ToDto only when present, otherwise left
        // null; the user's identity and contact fields go into a nested UserAttributeDto while Id
        // and Email stay on UserDto.
        CreateMap<MemberContract, MemberDto>()
            .ForMember(dest => dest.MemberAttribute, memberOptions => memberOptions.MapFrom(src => new MemberAttributeDto()
        {
            Nickname = src.Nickname,
            Location = src.Location is not null ? src.Location.ToDto() : null,
            Radius = src.Radius,
            LocationRadius = src.LocationRadius is not null ? src.LocationRadius.ToDto() : null
        })).ForMember(dest => dest.User, opt => opt.MapFrom(o => new UserDto()
        {
            Id = o.User.Id,
            Email = o.User.Email,
            UserAttribute = new UserAttributeDto()
            {
                IdentityId = o.User.IdentityId,
                Name = o.User.Name,
                Surname = o.User.Surname,
                Address = o.User.Address,
                Cap = o.User.Cap,
                City = o.User.City,
                Province = o.User.Province,
                Telefono = o.User.Telefono,
                Updated = o.User.Updated,
                Language = o.User.Language,
                Country = o.User.Country
            }
        }));
        #endregion
    }
}
