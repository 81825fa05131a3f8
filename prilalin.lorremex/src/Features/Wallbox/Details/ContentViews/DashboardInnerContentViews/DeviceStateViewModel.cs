/*
 * View model for a wallbox dashboard's device-state section: it holds charger, socket, OCPP and
 * charging-slot values as observable properties for binding. Setting EvseStateDto, including in
 * the constructor, runs OnEvseStateDtoChanged. That handler recomputes the state text, clears a
 * cable flag while charging, and may store a localized error message. The OpenAlertPopup command
 * later shows the stored message. The private _popupMessage field is the only link between these
 * two steps.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common;
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.Dtos;
using System.Diagnostics.CodeAnalysis;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.Converters;

namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews.DashboardInnerContentViews;
public partial class DeviceStateViewModel : ObservableObject
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowEvseState))]
    bool _connectCableWithinOneMinute;

    [ObservableProperty]
    bool _isSectionDisabled;

    [ObservableProperty]
    bool _forceChargingButtonsDisabled;

    [ObservableProperty]
    EvseStateVerboseDto _evseStateDto;

    [ObservableProperty]
    IWallboxDto _wallboxDto;

    [ObservableProperty]
    string _evseStateText;

    [ObservableProperty]
    bool _evseStatePopupInfoVisible;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(OcppIsConnected))]
    DashboardViewModel.EnumOcppState _ocppState;

    [ObservableProperty]
    string _nextChargingSlot;

    [ObservableProperty]
    Sockets _socketSelected;

    public bool ShowEvseState => ConnectCableWithinOneMinute == false;
    /// <summary>
    /// Connecting counts as connected, so anything bound to this flag treats a connection still
    /// being set up like an open one.
    /// </summary>
    public bool OcppIsConnected => OcppState == DashboardViewModel.EnumOcppState.Connecting || OcppState == DashboardViewModel.EnumOcppState.Connected;

    /// <summary>
    /// A null or empty value means no alert is available; OpenAlertPopup then does nothing.
    /// </summary>
    string? _popupMessage = null;

    public DeviceStateViewModel(
        bool isSectionDisabled,
        bool forceChargingButtonsDisabled,
        EvseStateVerboseDto evseStateDto,
        IWallboxDto wallboxDto,
        DashboardViewModel.EnumOcppState ocppState,
        string nextChargingSlot,
        Sockets socketSelected
    ) {
        NextChargingSlot = nextChargingSlot;
        OcppState = ocppState;
        WallboxDto = wallboxDto;
        // This assignment fires OnEvseStateDtoChanged, so the state text and popup are computed
        // during construction.
        EvseStateDto = evseStateDto;
        IsSectionDisabled = isSectionDisabled;
        ForceChargingButtonsDisabled = forceChargingButtonsDisabled;
        SocketSelected = socketSelected;
    }

    partial void OnEvseStateDtoChanged(EvseStateVerboseDto value) {
        if(EvseStateDto.EvseState.IsCharging()) {
            ConnectCableWithinOneMinute = false;
        }

        EvseStateText = (string)new EvseStateVerboseDtoToDescriptionConverter().Convert(value, typeof(string), null!, System.Globalization.CultureInfo.CurrentCulture);

        // Clearing first ensures a message left from an earlier faulted state never survives into
        // a later update that sets none.
        ResetEvseStatePopupInfoVisible();
        
        switch(EvseStateDto.EvseState)
        {
            case EVSEState.Faulted: {
                if(EvseStateDto.EvseSystemErrors != EVSESystemErrors.None)
                {
                    // The key comes from the enum's numeric value, so an error with value 3 looks
                    // up "EvseSystemError_3".
                    string translationKey = $"EvseSystemError_{(Int32)EvseStateDto.EvseSystemErrors}";
                    string localization = Localizator.Instance[translationKey];
                    // A result equal to the key (case-insensitive) is treated as having no
                    // translation, and the popup stays hidden.
                    if(localization.Equals(translationKey, StringComparison.InvariantCultureIgnoreCase) == false)
                    {
                        EvseStatePopupInfoVisible = true;
                        _popupMessage = localization;                    
                        return;
                    }
                }
            }
            break;

            case EVSEState.Suspended:
            {
                if(EvseStateDto.EVSEChargeSuspReason == EVSEChargeSuspReason.Error)
                {
                    // This changes the shared DTO in place rather than assigning a new one, so the
                    // handler does not run again.
                    EvseStateDto.EvseState = EVSEState.Faulted;

                    EvseStatePopupInfoVisible = true;
                    _popupMessage = Localizator.Instance["EvseSystemError_6"];
                }
            }
            break;
        }
    }

    /// <summary>
    /// Without concurrent executions, the command cannot run again while an alert is still awaited,
    /// so repeated taps do not stack alerts.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    async Task OpenAlertPopup()
    {            
        if(string.IsNullOrEmpty(_popupMessage) == false)
        {
            await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"], _popupMessage, Localizator.Instance["Ok"]);            
        }
    }

    void ResetEvseStatePopupInfoVisible() {
        EvseStatePopupInfoVisible = false;
        _popupMessage = null;
    }
}
