using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox.Configuration;

/// <summary>
/// Maximum current of a steady power wallbox, typed in ampere and stored in mA as its SCC limit.
/// The limits per wallbox model come from NetworkConfigurationService.IsConfigurationEvseValid.
/// Pairing goes on to the internet connection (multi-socket) or the Wi-Fi page; editing applies
/// the limit to the wallbox through the success page.
/// </summary>
public partial class InstallationPageViewModel : BaseViewModel
{
    private readonly INetworkConfigurationService _networkConfigurationService;

    [ObservableProperty] private string _inputValue;
    [ObservableProperty] private IWallboxDto _wallboxDto;
    [ObservableProperty] private string _nextStepDescription;

    private NetworkWallboxDto NetworkWallbox { get; set; }
    private NetworkUpdateDto NetworkUpdateDto { get; set; }
    private bool IsPairing { get; set; }

    public InstallationPageViewModel(ISendMessages sender, IConnectionService connectionService,
        INetworkConfigurationService networkConfigurationService) : base(sender, connectionService)
    {
        _networkConfigurationService = networkConfigurationService;
    }

    public override Task OnNavigatedTo(object parameters)
    {
        var dto = (InstallationPageDto)parameters;
        NetworkWallbox = dto.NetworkWallbox;
        NetworkUpdateDto = dto.NetworkUpdateDto;
        IsPairing = dto.IsPairing;
        WallboxDto = NetworkWallbox.Wallbox;

        // The stored limit is shown in ampere, e.g. 16000 mA as "16"; a wallbox without one starts
        // empty.
        var sccLimit = WallboxDto.WallboxAttribute.SCCLimit;
        InputValue = sccLimit > 0 ? (sccLimit / 1000m).ToString(CultureInfo.InvariantCulture) : string.Empty;
        NextStepDescription = IsPairing ? Localizator.Instance["NextBtn"] : Localizator.Instance["WizardButtonSave"];

        return base.OnNavigatedTo(parameters);
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Next()
    {
        try
        {
            await InnerNext();
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e);
        }
    }

    private async Task InnerNext()
    {
        if (!TryParseAmpere(InputValue, out var sccLimit))
        {
            // Unreadable text counts as out of range: 0 is below the minimum of every model, so
            // the service names the range of this wallbox model.
            await ShowLimits(_networkConfigurationService.IsConfigurationEvseValid(WallboxDto, 0));
            return;
        }

        var result = _networkConfigurationService.IsConfigurationEvseValid(WallboxDto, sccLimit);
        if (result != ConfigurationTreeValidationResult.Ok)
        {
            await ShowLimits(result);
            return;
        }

        WallboxDto.WallboxAttribute.SCCLimit = sccLimit;
        // The power this limit allows at 230 V a phase, in watts, is what an Urban configuration shows.
        WallboxDto.WallboxAttribute.LocalMasterStaticAvailablePower = sccLimit * 230 / 1000 * (WallboxDto.WallboxAttribute.EVSEIsThreePhase ? 3u : 1u);

        if (IsPairing)
        {
            // Copies keep the later pages from changing what this page shows when the user comes
            // back.
            var next = new NetworkWallboxDto(NetworkWallbox.Network.CreateDeepCopy(), WallboxDto.CreateDeepCopy());
            if (WallboxDto.IsUrban())
            {
                await PushHelper.PushChooseInternetConnectionPage(this, ChooseInternetConnectionPageDto.Create(next));
                return;
            }

            await PushHelper.PushWifiPage(this, WifiPageDto.Create(next));
            return;
        }

        // Multi-socket wallboxes take the limit by remote command, the others over Bluetooth.
        var command = WallboxDto.IsMultiSockets() ? SuccessPageCommandToExecute.Create(DeviceCommand.SetSccLimit) : null;

        // From the layout page the network is under maintenance and is saved with the wallbox.
        if (NetworkUpdateDto is not null)
        {
            await PushHelper.PushSuccessPage(this, SuccessPageDto.CreateForMaintenanceFromEditNetwork(WallboxDto, NetworkWallbox.Network, command));
            return;
        }

        await PushHelper.PushSuccessPage(this, IsOffline
            ? SuccessPageDto.CreateForOfflineMode(WallboxDto, NetworkWallbox.Network, command)
            : SuccessPageDto.Create(WallboxDto, NetworkWallbox.Network, command));
    }

    /// <summary>
    /// Accepts "16", "16.5" or "16,5" ampere and gives mA; empty, negative or non-numeric text is
    /// refused.
    /// </summary>
    public static bool TryParseAmpere(string text, out uint milliampere)
    {
        milliampere = 0;
        if (string.IsNullOrWhiteSpace(text) ||
            !decimal.TryParse(text.Trim().Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var ampere) ||
            ampere > uint.MaxValue / 1000m)
        {
            return false;
        }

        milliampere = (uint)Math.Round(ampere * 1000m);
        return true;
    }

    /// <summary>
    /// Each out-of-range result has its own text, filled with the bounds in ampere that apply to
    /// this wallbox, e.g. "between 6.5 A and 32 A".
    /// </summary>
    private async Task ShowLimits(ConfigurationTreeValidationResult result)
    {
        var (min, max) = result switch
        {
            ConfigurationTreeValidationResult.WallboxMaxCurrentOutOfRangeForChargyMode2 => (NetworkConfigurationService.ChargyMinCurrentmA, NetworkConfigurationService.ChargyMaxCurrentInMode2mA),
            ConfigurationTreeValidationResult.WallboxMaxCurrentOutOfRangeForChargyMode3 => (NetworkConfigurationService.ChargyMinCurrentmA, NetworkConfigurationService.ChargyMaxCurrentInMode3mA),
            ConfigurationTreeValidationResult.UrbanMaxCurrentOutOfRange => (NetworkConfigurationService.UrbanMinCurrentmA, NetworkConfigurationService.UrbanMaxCurrentmA),
            _ => (NetworkConfigurationService.WallboxMinCurrentmA, NetworkConfigurationService.WallboxMaxCurrentmA)
        };

        // Wallboxes whose limit the service does not check (power management) get the generic text.
        var key = result == ConfigurationTreeValidationResult.Ok
            ? nameof(ConfigurationTreeValidationResult.WallboxMaxCurrentOutOfRange)
            : result.ToString();
        await DisplayAlert(Localizator.Instance["Error"], string.Format(Localizator.Instance[key], min / 1000d, max / 1000d), Localizator.Instance["Ok"]);
    }
}
