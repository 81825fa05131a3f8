namespace prilalin.lorremex.services.AutoMapper;

public static class AutoMapperConfig
{
    /// <summary>
    /// One mapper with every profile of this assembly.
    /// </summary>
    public static global::AutoMapper.IMapper BuildMapper() =>
        new global::AutoMapper.MapperConfiguration(c => c.AddMaps(typeof(AutoMapperConfig).Assembly)).CreateMapper();
}
