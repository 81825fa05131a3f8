using prilalin.lorremex.services.AutoMapper;
using Xunit;

namespace prilalin.lorremex.Tests;

public class ServicesTests
{
    [Fact]
    public void MapperConfigurationIsValid()
    {
        var mapper = AutoMapperConfig.BuildMapper();
        mapper.ConfigurationProvider.AssertConfigurationIsValid();
    }
}
