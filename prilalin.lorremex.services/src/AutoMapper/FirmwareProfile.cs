/*
 * Sets up AutoMapper conversions from an OTA response to a firmware DTO, from that DTO to the
 * Firmware repository model, and both ways between DeviceVersion and UpdateableFirmwares.
 */
namespace prilalin.lorremex.services.AutoMapper
{
    using global::AutoMapper;
    using common.Dtos;
    using common.Responses;
    using lorremex.repositories.Models;
    using prilalin.lorremex.services.Services.Dtos;

    public class FirmwareProfile : Profile
    {
        public FirmwareProfile()
        {
            // Id and DeviceProfileId are read from the Id property of nested objects, and Bytes is
            // ignored, so the firmware content must be filled in separately after mapping.
            CreateMap<OTAResponse, FirmwareDto>()
                .ForMember(d => d.Id, opt => opt.MapFrom(s => s.Id.Id))
                .ForMember(d => d.Title, opt => opt.MapFrom(s => s.Title))
                .ForMember(d => d.DeviceProfileId, opt => opt.MapFrom(s => s.DeviceProfileId.Id))
                .ForMember(d => d.Bytes, opt => opt.Ignore())
                .ForMember(d => d.VersionNumber, opt => opt.MapFrom(s => s.Version))
                .ForMember(d => d.Checksum, opt => opt.MapFrom(s => s.Checksum));

            // The DTO's Id goes to EntityId while the model's own Id is ignored and keeps its
            // default; the device profile id becomes ProfileType.
            CreateMap<FirmwareDto, Firmware>()
                .ForMember(d => d.Id, opt => opt.Ignore())
                .ForMember(d => d.EntityId, opt => opt.MapFrom(s => s.Id))
                .ForMember(d => d.Title, opt => opt.MapFrom(s => s.Title))
                .ForMember(d => d.ProfileType, opt => opt.MapFrom(s => s.DeviceProfileId))
                .ForMember(d => d.Bytes, opt => opt.Ignore())
                .ForMember(d => d.VersionNumber, opt => opt.MapFrom(s => s.VersionNumber))
                .ForMember(d => d.Checksum, opt => opt.MapFrom(s => s.Checksum));

            // ReverseMap also registers the opposite map, from UpdateableFirmwares back to
            // DeviceVersion.
            CreateMap<DeviceVersion, UpdateableFirmwares>()
                .ForMember(d => d.Id, opt => opt.Ignore())
                .ForMember(d => d.WallboxName, opt => opt.MapFrom(s => s.DeviceName))
                .ReverseMap();
        }
    }
}
