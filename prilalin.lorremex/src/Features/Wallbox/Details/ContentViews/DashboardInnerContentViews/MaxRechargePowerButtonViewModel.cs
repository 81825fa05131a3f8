using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.common.Dtos;

using System.Threading;

namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews.DashboardInnerContentViews;

public partial class MaxRechargePowerButtonViewModel : ObservableObject
{
    private readonly IBleServiceWrapper _bleServiceWrapper;

    public IWallboxDto WallboxDto { get; set; }
    
    public NetworkDto NetworkDto { get; set; }
    
    public BleConnectionInfoDto BleConnectionInfoDto { get; set; }

    public MaxRechargePowerButtonViewModel(IWallboxDto wallboxDto, NetworkDto networkDto, BleConnectionInfoDto bleConnectionInfoDto, IBleServiceWrapper bleServiceWrapper)
    {
        WallboxDto = wallboxDto;
        NetworkDto = networkDto;
        BleConnectionInfoDto = bleConnectionInfoDto;
        _bleServiceWrapper = bleServiceWrapper;
    }

    /// <summary>
    /// Taken from the page that is current when this view model is built, so it must be created
    /// while that page is shown. The cast throws if that binding context is not a BaseViewModel.
    /// </summary>
    [ObservableProperty]
    private BaseViewModel _baseVm = (BaseViewModel)Shell.Current.CurrentPage.BindingContext;
    
    /// <summary>
    /// AllowConcurrentExecutions=false keeps repeated taps from opening a second popup while the
    /// first is still running.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenMaxRechargePowerPopup()
    {
        try
        {
            await InnerOpenMaxRechargePowerPopup();
        }
        catch (Exception ex)
        {
            await BaseVm.ManageExceptionAsync(ex, true, true);
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenMaxRechargePowerInfo()
    {
        try
        {
            await InnerOpenMaxRechargePowerInfo();
        }
        catch (Exception ex)
        {
            await BaseVm.ManageExceptionAsync(ex, true, true);
        }
    }

    private async Task InnerOpenMaxRechargePowerPopup()
    {
        var popupReturn = await PushHelper.ShowMaxRechargePowerPopup(BaseVm, WallboxDto);
            
        // A null result means no value came back from the popup, so nothing is written to the
        // charger.
        if (popupReturn is null)
            return;
                    
        int maxRechargePower = ToMaxRechargeCurrent(popupReturn.MaxPowerInt, WallboxDto.WallboxAttribute.EVSEIsThreePhase);
        
        
        bool isConnected = BleConnectionInfoDto.IsConnected;

        // Without a Bluetooth connection the converted value is dropped and nothing is sent.
        if (isConnected)
        {
            // The write is cancelled after the default timeout. The source is disposed when this
            // block exits.
            using var cts = new CancellationTokenSource(BleServiceWrapperConsts.DefaultCancellationTokenTimeout);
            var networkWallboxDto = new NetworkWallboxDto(new NetworkDto(),
                new WallboxDto
                {
                    SerialNumber = WallboxDto.SerialNumber,
                    // The write checks the firmware of this device profile.
                    WallboxType = WallboxDto.WallboxType,
                    WallboxAttribute = WallboxDto.WallboxAttribute
                });
                
            networkWallboxDto.Wallbox.WallboxAttribute.MaxRechargePower = maxRechargePower;
            
            var result = await _bleServiceWrapper.WriteParametersWithSettingsAsync(networkWallboxDto, BLE.ParametersSettings.MaxRechargePower, cts);
            // A wallbox that refused the value keeps its old limit; the user is told so.
            if (result.HasErrors)
            {
                await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["ErrorCommunicationBluetooth"], Localizator.Instance["Ok"]);
            }
        }
    }
    /// <summary>
    /// The popup offers kilowatts; the wallbox takes amps. Converts watts to amps, truncating
    /// toward zero. Three-phase divides by 690 (3 × 230 V): 11 kW gives 15.94, stored as 15 A.
    /// Single-phase divides by 230: 7.4 kW gives 32.17, stored as 32 A. The watts are rounded
    /// first, so a picker step such as 2.3 kW held as 2.2999… still gives 10 A.
    /// </summary>
    public static int ToMaxRechargeCurrent(double kilowatts, bool isThreePhase)
    {
        var watts = Math.Round(kilowatts * 1000);
        return (int)(watts / (isThreePhase ? 690.0 : 230.0));
    }

    private async Task InnerOpenMaxRechargePowerInfo()
    {
        await PushHelper.ShowMaxRechargePowerInfoPopup(BaseVm);
    }
}
