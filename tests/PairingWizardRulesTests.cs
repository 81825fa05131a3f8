using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.Features.Network.Wizard;
using prilalin.lorremex.Features.Wallbox.Configuration;
using prilalin.lorremex.Features.Wallbox.Wizard;
using prilalin.lorremex.Features.Wallbox.Wizard.MasterSlave;
using Xunit;

namespace prilalin.lorremex.Tests;

/// <summary>
/// Input rules of the pairing wizard pages (part 001): the scanned code, the maximum current typed
/// in ampere, the master/slave power and slave count, and the per-phase currents.
/// </summary>
public class PairingWizardRulesTests
{
    [Theory]
    [InlineData("24DB070001;0123456789", "24DB070001", "0123456789")]
    [InlineData("24DB070001\n0123456789", "24DB070001", "0123456789")]
    [InlineData("SN=24DB070001;PUK=0123456789", "24DB070001", "0123456789")]
    [InlineData("puk: 0123456789, serial: 24DB070001", "24DB070001", "0123456789")]
    [InlineData("https://pair.example/add?sn=24DB070001&puk=0123456789", "24DB070001", "0123456789")]
    public void ScannedCodeGivesSerialAndPuk(string code, string serial, string puk)
    {
        Assert.True(PairScanViewModel.TryReadCode(code, out var readSerial, out var readPuk));
        Assert.Equal((serial, puk), (readSerial, readPuk));
    }

    [Theory]
    [InlineData("")]
    [InlineData("24DB070001")]
    [InlineData("SN=24DB070001")]
    public void CodeWithoutBothFieldsIsRefused(string code)
    {
        Assert.False(PairScanViewModel.TryReadCode(code, out _, out _));
    }

    [Theory]
    [InlineData("16", true, 16000u)]
    [InlineData("6,5", true, 6500u)]
    [InlineData(" 32.0 ", true, 32000u)]
    [InlineData("-6", false, 0u)]
    [InlineData("abc", false, 0u)]
    [InlineData("", false, 0u)]
    public void MaximumCurrentIsTypedInAmpere(string text, bool valid, uint milliampere)
    {
        Assert.Equal(valid, InstallationPageViewModel.TryParseAmpere(text, out var value));
        Assert.Equal(milliampere, value);
    }

    /// <summary>
    /// From the smallest supply of the grid type up to the network's supply, in W.
    /// </summary>
    [Theory]
    [InlineData(false, 7400u, 2000u, 7400u)]
    [InlineData(true, 22000u, 4500u, 22000u)]
    [InlineData(true, 0u, 4500u, 150000u)]
    [InlineData(false, 0u, 2000u, 15000u)]
    public void MasterSlavePowerRange(bool threePhase, uint supply, uint min, uint max)
    {
        var network = new NetworkDto { NetworkAttributeDto = new NetworkAttributeDto { GridIsThreePhase = threePhase, SupplyMaxPower = supply } };

        Assert.Equal((min, max), MasterSlaveConfigPowerViewModel.PowerRange(network));
    }

    /// <summary>
    /// The slave count bounds the Modbus addresses 1..n, so it runs from the slaves already in the
    /// network (at least one) to 247.
    /// </summary>
    [Theory]
    [InlineData("0", 1, false)]
    [InlineData("1", 1, true)]
    [InlineData("2", 3, false)]
    [InlineData("247", 1, true)]
    [InlineData("248", 1, false)]
    [InlineData("x", 1, false)]
    public void SlaveCountRange(string text, int minSlaves, bool valid)
    {
        Assert.Equal(valid, MasterSlaveConfigPowerViewModel.IsSlaveNumberValid(text, minSlaves, out _));
    }

    [Fact]
    public void SlaveCountCannotDropBelowTheSlavesInTheNetwork()
    {
        IWallboxDto Box(EVSEOperationgMode mode) => new WallboxDto { WallboxAttribute = new WallboxAttributeDto { OperationgMode = mode } };

        Assert.Equal(1, MasterSlaveConfigPowerViewModel.MinSlaveNumber(new List<IWallboxDto>()));
        Assert.Equal(2, MasterSlaveConfigPowerViewModel.MinSlaveNumber(new List<IWallboxDto>
        {
            Box(EVSEOperationgMode.MasterMode), Box(EVSEOperationgMode.SlaveMode), Box(EVSEOperationgMode.SlaveMode)
        }));
    }

    /// <summary>
    /// Each phase takes 7 A up to the supply split over three phases (22 kW gives 31 A).
    /// </summary>
    [Theory]
    [InlineData("6", false)]
    [InlineData("7", true)]
    [InlineData("31", true)]
    [InlineData("32", false)]
    [InlineData("", false)]
    public void PhaseCurrentRange(string text, bool valid)
    {
        var network = new NetworkDto { NetworkAttributeDto = new NetworkAttributeDto { GridIsThreePhase = true, SupplyMaxPower = 22000 } };

        Assert.Equal(valid, SetupThreePhaseMasterSlaveViewModel.IsPhaseCurrentValid(text, SetupThreePhaseMasterSlaveViewModel.MaxPhaseCurrent(network), out _));
    }
}

/// <summary>
/// The wizard's wiring and Modbus rules, as the app's own pages and view models apply them on the
/// phone stand-in: a grid line taken twice by a three-phase wallbox is refused, a single-phase grid
/// leaves it L1 alone, and a Modbus address not chosen or beyond the slave count is refused.
/// </summary>
[Collection("Database")]
public class PairingWizardRefusalsTests(TempFolder folder)
{
    /// <summary>On a three-phase grid a three-phase wallbox takes three different lines; on a
    /// single-phase grid the page leaves one choice, L1.</summary>
    [Fact]
    public async Task AThreePhaseWallboxIsWiredToThreeDifferentLinesOrToTheOnlyOne()
    {
        var (ui, phone) = await PagesTests.StartPhoneAsync(folder);
        MasterSlaveWiringViewModel threePhase = null, singlePhase = null;
        await ui.Run(async () =>
        {
            threePhase = (MasterSlaveWiringViewModel)phone.Services.GetRequiredService<MasterSlaveWiringPage>().BindingContext;
            await threePhase.OnNavigatedTo(MasterSlaveWiringDto.Create(NetworkWallbox(gridIsThreePhase: true)));
            threePhase.SelectedLineL3 = threePhase.SelectedLineL1;
            singlePhase = (MasterSlaveWiringViewModel)phone.Services.GetRequiredService<MasterSlaveWiringPage>().BindingContext;
            await singlePhase.OnNavigatedTo(MasterSlaveWiringDto.Create(NetworkWallbox(gridIsThreePhase: false)));
        });

        Assert.Contains(">>> alert: Warning | The wiring is not valid.", await AlertAsync(threePhase.NextCommand, "The wiring is not valid."));
        Assert.Equal(AcPhaseLineId.None, threePhase.NetworkWallbox.Wallbox.WallboxAttribute.AcPhaseLineId1);
        Assert.Equal("L1", singlePhase.SelectedLineL1?.Description);
        Assert.True(singlePhase.SelectedLineL2 is null && singlePhase.SelectedLineL3 is null);
    }

    [Fact]
    public async Task APairedSlaveNeedsAModbusAddressWithinTheSlaveCount()
    {
        var (ui, phone) = await PagesTests.StartPhoneAsync(folder);
        var parameters = new MasterSlaveParametersViewModel(phone.Services.GetRequiredService<ISendMessages>(),
            phone.Services.GetRequiredService<IConnectionService>(), WallboxRulesTests.CallRecorder.Create<INetworkService>().Fake);
        await ui.Run(() => parameters.OnNavigatedTo(MasterSlaveParametersDto.Create(NetworkWallbox(gridIsThreePhase: true, slaves: 2), true)));

        Assert.Contains(">>> alert: Error | Enter a Modbus address.", await AlertAsync(parameters.NextCommand, "Enter a Modbus address."));
        parameters.CurrentModbusAddress = new ModbusDto(3);
        Assert.Contains(">>> alert: Error | The Modbus address is too large.", await AlertAsync(parameters.NextCommand, "The Modbus address is too large."));
        Assert.Equal(0, parameters.NetworkWallbox.Wallbox.WallboxAttribute.SlaveId);
    }

    /// <summary>Answers what the app showed before (the backend is not running here), runs the
    /// command and returns the screen once the expected alert shows, then answers it.</summary>
    private async Task<string> AlertAsync(IAsyncRelayCommand command, string text)
    {
        var (ui, phone) = await PagesTests.StartPhoneAsync(folder);
        while ((await phone.RunAsync("screen")).Contains(">>> alert")) await phone.RunAsync("answer OK");
        await ui.Run(() => { _ = command.ExecuteAsync(null); });
        var screen = await phone.RunAsync($"wait {text}");
        await phone.RunAsync("answer OK");
        return screen;
    }

    private static NetworkWallboxDto NetworkWallbox(bool gridIsThreePhase, byte slaves = 0) => new(
        new NetworkDto { NetworkAttributeDto = new NetworkAttributeDto { GridIsThreePhase = gridIsThreePhase, SlaveNumber = slaves } },
        new WallboxDto { SerialNumber = "24DB070001", WallboxAttribute = new WallboxAttributeDto { EVSEIsThreePhase = true } });
}
