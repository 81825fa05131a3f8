/*
 * Checks two shared helpers: a charge transaction written to JSON and read back, with ChargeTime
 * stored as whole seconds and energy read back in kWh, and the lookup that turns a wallbox serial
 * number into a device profile name and a product.
 */
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Helpers;
using Xunit;

namespace prilalin.lorremex.Tests;

public class CommonHelpersTests
{
    [Fact]
    public void JsonRoundTripKeepsChargeTimeInSeconds()
    {
        var dto = new ChargesTransactionDto { SerialNumber = "23DB070001", ChargeTime = TimeSpan.FromMinutes(90), TotEnergy = 7400 };

        var json = JsonHelper.Serialize(dto);
        var back = JsonHelper.Deserialize<ChargesTransactionDto>(json);

        // 90 minutes is written as 5400 seconds, a plain number and not a time string.
        Assert.Contains("\"ChargeTime\":5400", json);
        Assert.Equal(TimeSpan.FromMinutes(90), back.ChargeTime);
        Assert.Equal("23DB070001", back.SerialNumber);
        // A TotEnergy of 7400 reads back as 7.4 kWh, a factor of 1000.
        Assert.Equal(7.4m, back.TotEnergyInKwh);
    }

    [Fact]
    public void SerialNumberGivesItsDeviceProfile()
    {
        Assert.Equal("DB07", DeviceProfileHelper.GetNameBySerialNumber("23DB070001"));
        Assert.Null(DeviceProfileHelper.GetNameBySerialNumber("23DB0"));
        // The same serial that yields a profile name gives a known product, and the short one,
        // with no profile, gives Unknown.
        Assert.Equal(Products.PrilalinBoxC, new WallboxDto("23DB070001", "0", default).Product);
        Assert.Equal(Products.Unknown, new WallboxDto("23DB0", "0", default).Product);
    }
}
