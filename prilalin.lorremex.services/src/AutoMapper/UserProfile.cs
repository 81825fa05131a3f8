/*
 * Defines AutoMapper conversions between the User, AppConfiguration and OtaConfiguration entities,
 * their DTOs, registration requests and the user API contract. For users, the DTO keeps profile
 * fields in a nested UserAttribute, while the entity holds them flat, so the UserDto map pulls
 * them in through the UserAttributeDto map. OTA settings keep lists in string columns: a
 * comma-joined list and JSON arrays. The class holds no state; its maps take effect once the
 * profile is added to a mapper configuration.
 */
using System;
using System.Linq;
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Helpers;
using prilalin.lorremex.common.Requests;
using prilalin.lorremex.repositories.Models;
using prilalin.lorremex.services.ApiContracts;

namespace prilalin.lorremex.services.AutoMapper
{
    public class UserProfile : Profile
    {
        public UserProfile()
        {
            // IncludeMembers copies matching UserAttribute properties onto the same User through
            // the UserAttributeDto map below, so that map must exist. The DTO Id lands in EntityId
            // while the entity's own Id is never overwritten. ReverseMap also registers User to
            // UserDto.
            CreateMap<UserDto, User>()
                .IncludeMembers(s => s.UserAttribute)
                .ForMember(d => d.Id, opt => opt.Ignore())
                .ForMember(d => d.EntityId, opt => opt.MapFrom(s => s.Id))
                .ForMember(d => d.Language, opt => opt.MapFrom(s => s.UserAttribute.Language))
                .ForMember(d => d.Delivered, opt => opt.Ignore())
                .ReverseMap();

            // Used only as the included member map, so EntityId and Email are ignored here because
            // the outer UserDto map supplies them.
            CreateMap<UserAttributeDto, User>()
                .ForMember(d => d.Id, opt => opt.Ignore())
                .ForMember(d => d.EntityId, opt => opt.Ignore())
                .ForMember(d => d.Email, opt => opt.Ignore())
                .ForMember(d => d.Delivered, opt => opt.Ignore());

            // IsDebuggable has no source on the entity and keeps its default value.
            CreateMap<User, UserAttributeDto>()
                .ForMember(d => d.IsDebuggable, opt => opt.Ignore());

            // A registration never sets identity, language, admin rights or delivery; Updated is
            // stamped with the UTC time of mapping, and the privacy terms are this app's.
            CreateMap<RegistrationRequest, User>()
                .ForMember(d => d.Id, opt => opt.Ignore())
                .ForMember(d => d.IdentityId, opt => opt.Ignore())
                .ForMember(d => d.Language, opt => opt.Ignore())
                .ForMember(d => d.SuperAdmin, opt => opt.Ignore())
                .ForMember(d => d.Delivered, opt => opt.Ignore())
                .ForMember(d => d.Updated, opt => opt.MapFrom(o => DateTime.UtcNow))
                .ForMember(d => d.AppName, opt => opt.MapFrom(o => PrivacyComponent.App))
                .ForMember(d => d.EntityId, opt => opt.Ignore());
            // Leaves UserAttribute and Id unset, so only top-level members whose names match are
            // copied from the request.
            CreateMap<RegistrationRequest, UserDto>()
                .ForMember(d => d.UserAttribute, opt => opt.Ignore())
                .ForMember(d => d.Id, opt => opt.Ignore());

            // PopupInfo is not filled from the entity and keeps whatever default the DTO gives it.
            CreateMap<AppConfiguration, AppConfigurationDto>()
                .ForMember(d => d.PopupInfo, opt => opt.Ignore());

            // Id is ignored, so mapping onto an existing entity keeps its key.
            CreateMap<AppConfigurationDto, AppConfiguration>()
                .ForMember(d => d.Id, opt => opt.Ignore());

            // LinuxProfiles is joined with commas and no escaping, so ["a","b"] is stored as "a,b";
            // the OTA list (in the ObsoleteOtas column) and the command compatibilities are stored
            // as JSON, since their entries are objects.
            CreateMap<OtaConfigurationDto, OtaConfiguration>()
                .ForMember(d => d.LinuxProfiles, opt => opt.MapFrom(s => string.Join(",", s.LinuxProfiles)))
                .ForMember(d => d.ObsoleteOtas, opt => opt.MapFrom(s => JsonHelper.Serialize(s.Otas)))
                .ForMember(d => d.CommandCompatibilities, opt => opt.MapFrom(s => JsonHelper.Serialize(s.CommandCompatibilities)))
                .ForMember(d => d.Id, opt => opt.Ignore());

            // Reading splits LinuxProfiles on commas and drops empty entries, without a null or
            // empty check, unlike the two JSON columns, which give empty arrays when empty.
            CreateMap<OtaConfiguration, OtaConfigurationDto>()
                .ForMember(d => d.LinuxProfiles, opt => opt.MapFrom(s => s.LinuxProfiles.Split(",", StringSplitOptions.RemoveEmptyEntries)))
                .ForMember(d => d.Otas, opt => opt.MapFrom(s => string.IsNullOrEmpty(s.ObsoleteOtas) ? Array.Empty<OtaDto>() : JsonHelper.Deserialize<OtaDto[]>(s.ObsoleteOtas)))
                .ForMember(d => d.CommandCompatibilities, opt => opt.MapFrom(
                    s => string.IsNullOrEmpty(s.CommandCompatibilities) ?
                    Array.Empty<CommandsCompatibilityDto>() :
                    JsonHelper.Deserialize<CommandsCompatibilityDto[]>(s.CommandCompatibilities)));

            // The contract is flat, so the nested UserAttributeDto is built by hand from its
            // fields. UserType and AppName are converted by cast, which keeps the underlying
            // numeric value rather than matching by name.
            CreateMap<UserContract, UserDto>()
                .ForMember(d => d.UserAttribute,
                            opt => opt.MapFrom(o => new UserAttributeDto
                            {
                                IdentityId = o.IdentityId,
                                Address = o.Address,
                                Cap = o.Cap,
                                City = o.City,
                                Country = o.Country,
                                Language = o.Language,
                                Province = o.Province,
                                Name = o.Name,
                                Surname = o.Surname,
                                Telefono = o.Telefono,
                                SuperAdmin = o.SuperAdmin,
                                PrivacyAccepted = o.PrivacyAccepted,
                                MarketingAccepted = o.MarketingAccepted,
                                AppName = (PrivacyComponent?)o.AppName,
                                UserType = (UserTypeDto)o.UserType,
                                VatNumber = o.VatNumber
                            })
                    );
        }
    }

}
