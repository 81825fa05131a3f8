/*
 * Pins the pairing rules of NetworkConfigurationService and NetworkService against fixed inputs.
 * The current limits per profile are checked through IsConfigurationEvseValid, and the layout
 * power through IsChosenLayoutValid. The service for both is built with a null dependency, so
 * these tests can pass only if those checks never touch it. Free slave addresses are checked
 * through GetAvailableSlaveIds. For them, a CacheRepository in a temporary folder is seeded under
 * the network's cache key and handed to a NetworkService whose connection always reports
 * disconnected, so each expected result follows from the seeded entries alone.
 */
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.common.Interfaces.Models;
using prilalin.lorremex.repositories.Cache;
using prilalin.lorremex.repositories.Helpers;
using prilalin.lorremex.services.AutoMapper;
using prilalin.lorremex.services.Services;
using Xunit;

namespace prilalin.lorremex.Tests;

/// <summary>
/// Rules the pairing wizard applies through the services: the wallbox maximum current per model,
/// the supply power a dynamic three-phase layout needs, and the free Modbus addresses of slaves.
/// </summary>
public class PairingRulesTests
{
    /// <summary>
    /// Builds a minimal wallbox whose type is the given profile code and whose serial embeds it,
    /// e.g. DB07 gives 24DB070001. Only IsMode2On and Dpm are set on its attributes, the two flags
    /// these tests vary.
    /// </summary>
    private static WallboxDto Wallbox(string profile, bool mode2 = false, bool dpm = false) => new()
    {
        SerialNumber = $"24{profile}0001",
        WallboxType = profile,
        WallboxAttribute = new WallboxAttributeDto { IsMode2On = mode2, Dpm = dpm }
    };

    /// <summary>
    /// Both bounds are inclusive and in mA: a standard wallbox takes 6.5–32 A.
    /// </summary>
    [Theory]
    [InlineData(6499u, ConfigurationTreeValidationResult.WallboxMaxCurrentOutOfRange)]
    [InlineData(6500u, ConfigurationTreeValidationResult.Ok)]
    [InlineData(32000u, ConfigurationTreeValidationResult.Ok)]
    [InlineData(32001u, ConfigurationTreeValidationResult.WallboxMaxCurrentOutOfRange)]
    public void StandardWallboxCurrentRange(uint sccLimit, ConfigurationTreeValidationResult expected)
    {
        // The rows 6499 and 32001 each sit one mA outside a bound, and 6500 and 32000 sit exactly
        // on one.
        Assert.Equal(expected, new NetworkConfigurationService(null).IsConfigurationEvseValid(Wallbox("DB07"), sccLimit));
    }

    /// <summary>
    /// A Chargy takes up to 10 A in mode 2 and up to 20 A in mode 3, so 15 A fails only in mode 2.
    /// </summary>
    [Theory]
    [InlineData(true, 10000u, ConfigurationTreeValidationResult.Ok)]
    [InlineData(true, 15000u, ConfigurationTreeValidationResult.WallboxMaxCurrentOutOfRangeForChargyMode2)]
    [InlineData(false, 15000u, ConfigurationTreeValidationResult.Ok)]
    [InlineData(false, 20001u, ConfigurationTreeValidationResult.WallboxMaxCurrentOutOfRangeForChargyMode3)]
    [InlineData(false, 6000u, ConfigurationTreeValidationResult.WallboxMaxCurrentOutOfRangeForChargyMode3)]
    public void ChargyCurrentRangeFollowsItsMode(bool mode2, uint sccLimit, ConfigurationTreeValidationResult expected)
    {
        // The last row shows that mode 3 also has a lower bound: 6000 mA is refused with the mode
        // 3 result, not the mode 2 one.
        Assert.Equal(expected, new NetworkConfigurationService(null).IsConfigurationEvseValid(Wallbox("CH01", mode2), sccLimit));
    }

    /// <summary>
    /// A multi-socket wallbox takes 16–64 A.
    /// </summary>
    [Theory]
    [InlineData(15999u, ConfigurationTreeValidationResult.UrbanMaxCurrentOutOfRange)]
    [InlineData(16000u, ConfigurationTreeValidationResult.Ok)]
    [InlineData(64000u, ConfigurationTreeValidationResult.Ok)]
    [InlineData(64001u, ConfigurationTreeValidationResult.UrbanMaxCurrentOutOfRange)]
    public void MultiSocketWallboxCurrentRange(uint sccLimit, ConfigurationTreeValidationResult expected)
    {
        // The profile code US01 selects the multi-socket rule, which reports its own result,
        // UrbanMaxCurrentOutOfRange, instead of the standard one.
        Assert.Equal(expected, new NetworkConfigurationService(null).IsConfigurationEvseValid(Wallbox("US01"), sccLimit));
    }

    /// <summary>
    /// With Dpm set, the limit passed is 0, below every range above, yet the result is Ok.
    /// </summary>
    [Fact]
    public void PowerManagedWallboxHasNoCurrentLimitToCheck()
    {
        Assert.Equal(ConfigurationTreeValidationResult.Ok, new NetworkConfigurationService(null).IsConfigurationEvseValid(Wallbox("DB07", dpm: true), 0));
    }

    /// <summary>
    /// Only a three-phase grid with the dynamic (power management) layout is bounded, to
    /// 4.5–150 kW; a single-phase grid or another layout is always accepted here.
    /// </summary>
    [Theory]
    [InlineData(true, NetworkType.PowerManagementOn, 4499u, false)]
    [InlineData(true, NetworkType.PowerManagementOn, 4500u, true)]
    [InlineData(true, NetworkType.PowerManagementOn, 150000u, true)]
    [InlineData(true, NetworkType.PowerManagementOn, 150001u, false)]
    [InlineData(true, NetworkType.SteadyPower, 200000u, true)]
    [InlineData(false, NetworkType.PowerManagementOn, 1000u, true)]
    public void ChosenLayoutPowerRange(bool threePhase, NetworkType layout, uint supplyMaxPower, bool expected)
    {
        // Only grid type, layout and supply power are set; the network has no Uid and no
        // wallboxes.
        var network = new NetworkDto
        {
            NetworkAttributeDto = new NetworkAttributeDto { GridIsThreePhase = threePhase, NetworkType = layout, SupplyMaxPower = supplyMaxPower }
        };

        // SteadyPower at 200000 W passes although it is beyond 150000, and 1000 W passes on a
        // single-phase grid although it is below 4500.
        Assert.Equal(expected, new NetworkConfigurationService(null).IsChosenLayoutValid(network));
    }

    /// <summary>
    /// Slave addresses run from 1 to the network's slave count, less those its wallboxes hold;
    /// offline the wallboxes come from the cached network list.
    /// </summary>
    [Fact]
    public async Task FreeModbusAddressesAreTheSlaveRangeLessTheUsedOnes()
    {
        // Each Modbus test uses a folder of its own, removed in finally even when an assertion
        // fails.
        var folder = Directory.CreateTempSubdirectory();
        try
        {
            var cache = new CacheRepository(folder.FullName);
            // The key is built from the Uid n1, the same Uid the network below carries, so the
            // lookup finds these three chargers: the master at address 0 and slaves at 2 and 4.
            cache.Add<IEnumerable<IEvse>>(CacheKeyHelper.GetEvsesInNetworkCacheKey("n1"), new List<IEvse>
            {
                Evse("24DB070001", EVSEOperationgMode.MasterMode, 0),
                Evse("24DB070002", EVSEOperationgMode.SlaveMode, 2),
                Evse("24DB070003", EVSEOperationgMode.SlaveMode, 4)
            });
            // Only the mapper, the disconnected connection and the cache are given; the test can
            // pass only if this call reaches none of the null dependencies.
            var service = new NetworkService(null, AutoMapperConfig.BuildMapper(), null, new Offline(), cache, null, null, null, null, null, null, null, null, null, null, null);
            var network = new NetworkDto { Uid = "n1", NetworkAttributeDto = new NetworkAttributeDto { NetworkType = NetworkType.MasterSlave, SlaveNumber = 5 } };

            var free = await service.GetAvailableSlaveIds(network);

            // SlaveNumber 5 gives 1..5. Removing the slaves' 2 and 4 leaves 1, 3 and 5, while the
            // master's 0 lies outside the range and removes nothing.
            Assert.Equal(new[] { 1, 3, 5 }, free);
        }
        finally
        {
            folder.Delete(true);
        }
    }

    [Fact]
    public async Task NetworkWithoutSlavesOffersNoModbusAddress()
    {
        var folder = Directory.CreateTempSubdirectory();
        try
        {
            var cache = new CacheRepository(folder.FullName);
            cache.Add<IEnumerable<IEvse>>(CacheKeyHelper.GetEvsesInNetworkCacheKey("n2"), new List<IEvse>());
            var service = new NetworkService(null, AutoMapperConfig.BuildMapper(), null, new Offline(), cache, null, null, null, null, null, null, null, null, null, null, null);
            // SlaveNumber 0 gives the empty range 1..0, so nothing can be offered whatever the
            // cache holds.
            var network = new NetworkDto { Uid = "n2", NetworkAttributeDto = new NetworkAttributeDto { NetworkType = NetworkType.MasterSlave, SlaveNumber = 0 } };

            Assert.Empty(await service.GetAvailableSlaveIds(network));
        }
        finally
        {
            folder.Delete(true);
        }
    }

    /// <summary>
    /// Builds a cached charger with one primary socket; only the serial, OperationMode and SlaveId
    /// differ between entries.
    /// </summary>
    private static EvseDto Evse(string serial, EVSEOperationgMode mode, byte slaveId) => new()
    {
        Id = serial,
        SerialNumber = serial,
        DeviceProfile = "DB07",
        EvseName = serial,
        OperationMode = mode,
        SlaveId = slaveId,
        Sockets = new List<SocketDto> { new() { Id = serial, SerialNumber = serial, IsPrimary = true } }
    };

    /// <summary>
    /// Always reports disconnected and does nothing on DisconnectFromServer, so NetworkService
    /// stays offline and reads from the cache.
    /// </summary>
    private sealed class Offline : IConnectionService
    {
        public void DisconnectFromServer()
        {
        }

        public bool IsDisconnected() => true;
    }
}
