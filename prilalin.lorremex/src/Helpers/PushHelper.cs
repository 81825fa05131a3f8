/*
 * Extension methods on BaseViewModel give each screen and popup its own named entry point. Most
 * pass their DTO unchanged to viewmodel.Push with a fixed page type. The Show methods call
 * ShowPopupAsync with a result type and a popup view model type, and hand back what it returns.
 * Only PushNextPageAfterWiring has logic of its own. It uses the wallbox's operating mode, the
 * network type, the pairing flag and dynamic load management to pick which of four pushes follows
 * the wiring step.
 */
using prilalin.lorremex.Dto;
using prilalin.lorremex.Dto.OfflineEdit;
using prilalin.lorremex.Features.Wallbox.Wizard;
using prilalin.lorremex.Features.Wallbox;
using prilalin.lorremex.Features.Wallbox.Wizard.MasterSlave;
using prilalin.lorremex.Components.Content;
using System.Collections.ObjectModel;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Features.Network.Wizard;
using prilalin.lorremex.Features.Network.Configurations;
using prilalin.lorremex.Features.Wallbox.Configuration;
using prilalin.lorremex.Features.Network;
using prilalin.lorremex.Features.User.ContentViews;
using prilalin.lorremex.Features.Wallbox.Details;
using prilalin.lorremex.Features.Auth;
using prilalin.lorremex.Features.Home;
using prilalin.lorremex.Features.Network.User;
using prilalin.lorremex.Features.Privacy;
using prilalin.lorremex.Features.User;
using prilalin.lorremex.Features.Wallbox.Block;
using prilalin.lorremex.Features.Wallbox.Wizard.Diagnostic;
using prilalin.lorremex.Features.OfflineEdit;
using prilalin.lorremex.Features.TelemetryChart;
using prilalin.lorremex.Features.Wallbox.Configuration.SuperAdmin;
using prilalin.lorremex.Features.Support;

namespace prilalin.lorremex.Helpers;

public static class PushHelper
{
    #region Pair
    /// <summary>
    /// The page type in the generic argument decides what is shown, and the DTO goes to Push as it
    /// is, so callers choose the page by choosing the method.
    /// </summary>
    internal static async Task PushChooseInternetConnectionPage(this BaseViewModel viewmodel, ChooseInternetConnectionPageDto dto) => await viewmodel.Push<ChooseInternetConnectionPage>(dto);

    internal static async Task PushWifiPage(this BaseViewModel viewmodel, WifiPageDto dto) => await viewmodel.Push<WiFiPage>(dto);

    internal static async Task PushWifiCredential(this BaseViewModel viewmodel, WifiCredentialDto dto) => await viewmodel.Push<WifiCredentialsPage>(dto);

    internal static async Task PushConnectionPage(this BaseViewModel viewmodel, ConnectionPageDto dto) => await viewmodel.Push<ConnectionPage>(dto);
    
    internal static async Task PushPairSuccess(this BaseViewModel viewmodel, PairSuccessDto dto) => await viewmodel.Push<PairSuccess>(dto);

    internal static async Task PushPairSerialManually(this BaseViewModel viewmodel, PairSerialManuallyDto dto) => await viewmodel.Push<PairSerialManually>(dto);

    internal static async Task PushPairScan(this BaseViewModel viewmodel, PairScanDto dto) => await viewmodel.Push<PairScan>(dto);

    internal static async Task PushMasterSlaveConfigPower(this BaseViewModel viewmodel, MasterSlaveConfigPowerDto dto) => await viewmodel.Push<MasterSlaveConfigPowerPage>(dto);

    internal static async Task PushChooseNetworkLayout(this BaseViewModel viewmodel, ChooseNetworkLayoutDto dto) => await viewmodel.Push<ChooseNetworkLayout>(dto);

    internal static async Task PushLayoutInformation(this BaseViewModel viewmodel, LayoutInformationPageDto dto) => await viewmodel.Push<LayoutInformationPage>(dto);

    internal static async Task PushNetworkCreate(this BaseViewModel viewmodel, NetworkCreateDto dto) => await viewmodel.Push<NetworkCreatePage>(dto);
    
    internal static async Task PushNetworkDetailsPage(this BaseViewModel viewmodel, NetworkDetailsPageDto dto) => await viewmodel.Push<NetworkDetailsPage>(dto);

    internal static async Task PushNetworkCreatePhotovoltaic(this BaseViewModel viewmodel, NetworkCreatePhotovoltaicDto dto) => await viewmodel.Push<NetworkCreatePhotovoltaicPage>(dto);

    internal static async Task PushNetworkCreateElectrical(this BaseViewModel viewmodel, NetworkCreateElectricalDto dto) => await viewmodel.Push<NetworkCreateElectricalPage>(dto);

    internal static async Task PushMasterSlaveWiring(this BaseViewModel viewmodel,MasterSlaveWiringDto dto) => await viewmodel.Push<MasterSlaveWiringPage>(dto);

    /// <summary>
    /// Private: outside this class, the master/slave parameters page can be reached only through
    /// PushNextPageAfterWiring, which decides when it applies.
    /// </summary>
    private static async Task PushMasterSlaveParameters(this BaseViewModel viewmodel, MasterSlaveParametersDto dto) => await viewmodel.Push<MasterSlaveParametersPage>(dto);

    internal static async Task PushSuccessPage(this BaseViewModel viewmodel, SuccessPageDto dto) => await viewmodel.Push<SuccessPage>(dto);
    
    internal static async Task PushInstallationPage(this BaseViewModel viewmodel, InstallationPageDto dto) => await viewmodel.Push<InstallationPage>(dto);
    
    internal static async Task PushConfigurationOcppPage(this BaseViewModel viewmodel, ConfigurationOcppDto dto) => await viewmodel.Push<ConfigurationOcppPage>(dto);
    
    /// <summary>
    /// PushNetworkPage and PushNetworkParametersPage take the same NetworkPageDto, so one DTO
    /// instance can open either page.
    /// </summary>
    internal static async Task PushNetworkPage(this BaseViewModel viewmodel, NetworkPageDto dto) => await viewmodel.Push<NetworkPage>(dto);
    
    internal static async Task PushNetworkParametersPage(this BaseViewModel viewmodel, NetworkPageDto dto) => await viewmodel.Push<NetworkParametersPage>(dto);

    internal static async Task PushNetworkPowerManagerPage(this BaseViewModel viewModel, PowerManagementDto dto) => await viewModel.Push<NetworkPowerManagementPage>(dto);

    internal static async Task PushPairIntro(this BaseViewModel viewmodel, PairIntroDto dto) => await viewmodel.Push<PairIntro>(dto);

    /// <summary>
    /// ConfigurationPageDto feeds four pages: this one and the superadmin, advanced and dry-contact
    /// configuration pages. Only the method that is called selects the page.
    /// </summary>
    internal static async Task PushConfigurationPage(this BaseViewModel viewmodel, ConfigurationPageDto dto) => await viewmodel.Push<ConfigurationPage>(dto);

    internal static async Task PushSuperadminConfigurationPage(this BaseViewModel viewmodel, ConfigurationPageDto dto) => await viewmodel.Push<SuperadminConfigurationPage>(dto);

    internal static async Task PushAdvancedConfigurationPage(this BaseViewModel viewmodel, ConfigurationPageDto dto) => await viewmodel.Push<AdvancedConfigurationPage>(dto);

    internal static async Task PushWallboxDetailsPage(this BaseViewModel viewmodel, WallboxConfigurationDetailsDto dto) => await viewmodel.Push<WallboxConfigurationDetailsPage>(dto);

    internal static async Task PushDryContactConfigurationPage(this BaseViewModel viewmodel, ConfigurationPageDto dto) => await viewmodel.Push<DrycontactConfigurationPage>(dto);

    internal static async Task PushNewNetworkMemberPage(this BaseViewModel viewmodel, NewNetworkMemberPageDto dto) => await viewmodel.Push<NewNetworkMemberPage>(dto);
    internal static async Task PushRfidDetailsPage(this BaseViewModel viewmodel, RfidDetailsPageDto dto) => await viewmodel.Push<RfidDetailPage>(dto);

    internal static async Task PushAddRfidPage(this BaseViewModel viewmodel, AddRfidPageDto dto) => await viewmodel.Push<AddRfidPage>(dto);


    #endregion
    internal static async Task PushNetworkMemberPage(this BaseViewModel viewmodel, NetworkMemberPageDto dto) => await viewmodel.Push<NetworkMemberPage>(dto); 
    
    internal static async Task PushNetworkMemberDetailPage(this BaseViewModel viewmodel, NetworkMemberDetailPageDto dto) => await viewmodel.Push<NetworkMemberDetailPage>(dto);
    
    internal static async Task PushWallboxPage(this BaseViewModel viewmodel, WallboxDetailsDto dto) => await viewmodel.Push<WallboxPage>(dto);
    
    internal static async Task PushSessiondDetailsPage(this BaseViewModel viewmodel, SessionDetailsDto dto) => await viewmodel.Push<SessionDetailsPage>(dto);

    /// <summary>
    /// Popup methods name two types: the result type that ShowPopupAsync returns and the view model
    /// behind the popup. Here the result is an ObservableCollection of SelectableWallboxDto.
    /// </summary>
    internal static async Task<ObservableCollection<SelectableWallboxDto>> ShowSelectWbPopup(this BaseViewModel viewmodel, SelectWbPageDto dto) => await viewmodel.ShowPopupAsync<ObservableCollection<SelectableWallboxDto>, NewNetworkMemberPageSelectWbViewModel>(dto);

    internal static async Task<CountryDto> ShowCountryPickerPopup(this BaseViewModel viewmodel, CountryPickerPopupDto dto) => await viewmodel.ShowPopupAsync<CountryDto, CountryPickerViewModel>(dto);
    /// <summary>
    /// Passes null as the input, and the declared return is nullable, so callers have to handle a
    /// null BatteryPercentageDto.
    /// </summary>
    internal static async Task<BatteryPercentageDto?> ShowBatteryPercentagePopup(this BaseViewModel viewmodel) => await viewmodel.ShowPopupAsync<BatteryPercentageDto, BatteryPercentagePopupViewModel>(null);


    internal static async Task<TimeZoneDto> ShowTimeZonePickerPopup(this BaseViewModel viewmodel, TimeZonePickerPopupDto dto) => await viewmodel.ShowPopupAsync<TimeZoneDto, TimeZonePickerViewModel>(dto);
    /// <summary>
    /// rfid and network travel as one value tuple, because ShowPopupAsync takes a single input
    /// argument.
    /// </summary>
    internal static async Task<RfidDto?> ShowChangeRfidNamePopup(this BaseViewModel viewmodel, RfidDto rfid, NetworkDto network) => await viewmodel.ShowPopupAsync<RfidDto, ChangeRfidNameViewModel>((rfid, network));

    internal static async Task<VehicleDto?> ShowEditVehicleDataPopup(this BaseViewModel viewmodel, VehicleDto vehicle) => await viewmodel.ShowPopupAsync<VehicleDto, EditVehicleDataViewModel>(vehicle);

    internal static async Task<ChargesTransactionFilters?> ShowTelemetryFilterPopup(this BaseViewModel viewmodel, ChargesTransactionFilters dto) => await viewmodel.ShowPopupAsync<ChargesTransactionFilters, TelemetryFilterViewModel>(dto);
    /// <summary>
    /// Uses the DTO type as the result type but discards the result, so callers only await the
    /// popup's completion.
    /// </summary>
    internal static async Task ShowSetServerLinkPopup(this BaseViewModel viewmodel, SetServerLinkPopupDto dto) => await viewmodel.ShowPopupAsync<SetServerLinkPopupDto, SetServerLinkPopupViewModel>(dto);

    /// <summary>
    /// Turns the popup result into a flag: true when ShowPopupAsync returns a non-null IWallboxDto,
    /// false when it returns null.
    /// </summary>
    internal static async Task<bool> ShowChangeWallboxNamePopup(this BaseViewModel viewmodel, IWallboxDto dto) => await viewmodel.ShowPopupAsync<IWallboxDto, ChangeWallboxNameViewModel>(dto) is not null;
    /// <summary>
    /// Task as the result type and no value returned: this popup, like the two below, is awaited
    /// only for completion.
    /// </summary>
    internal static async Task ShowEditNetworkCostPopup(this BaseViewModel viewmodel, NetworkDto dto) => await viewmodel.ShowPopupAsync<Task, EditNetworkCostPopupViewModel>(dto);
    internal static async Task ShowDevicesUpdateDetailsPopup(this BaseViewModel viewmodel, DevicesUpdatesDto dto) => await viewmodel.ShowPopupAsync<Task, DevicesUpdateDetailsViewModel>(dto);

    internal static async Task ShowInfoPagePopup(this BaseViewModel viewmodel, PopupInfoWithTiming dto) => await viewmodel.ShowPopupAsync<Task, PopupInfoViewModel>(dto);

    internal static async Task PushTelemetryChartPage(this BaseViewModel viewmodel, ChargesTransactionDto dto) => await viewmodel.Push<TelemetryChartPage>(dto);

    internal static async Task PushModalWallboxUpdatePage(this BaseViewModel viewmodel, UpdateOtaDto dto) => await viewmodel.Push<WallboxUpdatePage>(dto);

    /// <summary>
    /// Like the other PushModal methods, this calls the same Push as every page push here. This
    /// method and the following ones use the overload without a DTO, because their pages receive no
    /// data.
    /// </summary>
    internal static async Task PushModalPrivacyPage(this BaseViewModel viewmodel) => await viewmodel.Push<PrivacyPage>();
    internal static async Task PushModalRegistrationPage(this BaseViewModel viewmodel) => await viewmodel.Push<RegistrationPage>();

    internal static async Task PushModalUpdateAppVersionPage(this BaseViewModel viewmodel) => await viewmodel.Push<UpdateAppVersionPage>();

    internal static async Task PushChangeUserPage(this BaseViewModel viewmodel) => await viewmodel.Push<ChangeUserPage>();

    /// <summary>
    /// Wraps the schedules and the two flags in a new SchedulePopupDto. CanSaveEmpty defaults to
    /// true and HasErrors to false, so a call that passes only the schedules gets those values.
    /// </summary>
    internal static async Task<WeekSchedulesDto> ShowSchedulePopup(this BaseViewModel viewmodel, IEnumerable<ScheduleDto> schedules, bool canSaveEmpty = true, bool hasErrors = false) 
        => await viewmodel.ShowPopupAsync<WeekSchedulesDto, SchedulePopupViewModel>(new SchedulePopupDto { Schedules = schedules,CanSaveEmpty = canSaveEmpty, HasErrors = hasErrors});

    /// <summary>
    /// Input and result are both VehicleDto, and the declared return is not nullable, unlike
    /// ShowEditVehicleDataPopup, which returns VehicleDto? for the same types.
    /// </summary>
    internal static async Task<VehicleDto> ShowVehicleSchedulePopup(this BaseViewModel viewmodel, VehicleDto vehicleDto)
      => await viewmodel.ShowPopupAsync<VehicleDto, VehicleSchedulePopupViewModel>(vehicleDto);

    #region Power
    /// <summary>
    /// The wallbox DTO goes in and a MaxRechargePowerDto comes back; the declared return is not
    /// nullable.
    /// </summary>
    internal static async Task<MaxRechargePowerDto> ShowMaxRechargePowerPopup(this BaseViewModel viewmodel, IWallboxDto dto) => await viewmodel.ShowPopupAsync<MaxRechargePowerDto,MaxRechargePowerPopupViewModel>(dto);

    /// <summary>
    /// Passes null as the input and names MaxPowerInfoPopup as the result type; the result is
    /// discarded.
    /// </summary>
    internal static async Task ShowMaxRechargePowerInfoPopup(this BaseViewModel viewmodel) => await viewmodel.ShowPopupAsync<MaxPowerInfoPopup, MaxPowerInfoPopupViewModel>(null);
    #endregion
    
    #region generic
    /// <summary>
    /// Overload for the non-pairing path: it forwards isPairing as false, so it ends on the
    /// master/slave parameters page or the success page, never on the power management or Wi-Fi
    /// page.
    /// </summary>
    internal static async Task PushNextPageAfterWiring(this BaseViewModel viewmodel, NetworkWallboxDto networkWallbox) => await PushNextPageAfterWiring(viewmodel, networkWallbox, false);

    internal static async Task PushBlockingPage(this BaseViewModel viewmodel, BlockingPageDto dto) => await viewmodel.Push<BlockingPage>(dto);
    internal static async Task PushBlockUnblockPairPage(this BaseViewModel viewmodel, BlockUnblockPairDto dto) => await viewmodel.Push<BlockUnblockPairPage>(dto);
    internal static async Task PushCheckConnectivityPage(this BaseViewModel viewModel, CheckConnectivityDto dto) => await viewModel.Push<CheckConnectivityPage>(dto);

    /// <summary>
    /// Pushes the page that follows the wiring step, according to operating mode and pairing
    /// </summary>
    internal static async Task PushNextPageAfterWiring(this BaseViewModel viewmodel, NetworkWallboxDto networkWallbox, bool isPairing)
    {
        // Master/slave operation leads to the parameters page only on non-OCPP networks. A
        // master/slave wallbox on an OCPP network falls through to the same branches as any other
        // mode.
        if (networkWallbox.Wallbox.WallboxAttribute.OperationgMode == common.BleModel.EVSEOperationgMode.MasterSlave && networkWallbox.Network.NetworkAttributeDto.NetworkType != common.Dtos.Types.NetworkType.OCPP)
        {
            // isPairing is handed to MasterSlaveParametersDto.Create, so the pairing state goes
            // with the data the next page receives.
            await viewmodel.PushMasterSlaveParameters(MasterSlaveParametersDto.Create(networkWallbox, isPairing));
        }
        else
        {
            // When pairing, the next page depends on dynamic load management; otherwise the
            // success page follows directly.
            if (isPairing)
            {
                // Example: pairing a wallbox with dynamic load management on opens the power
                // management page; with it off, the Wi-Fi page opens.
                if (networkWallbox.Wallbox.WallboxAttribute.IsDynamicLoadManagementOn)
                    await viewmodel.PushNetworkPowerManagerPage(PowerManagementDto.CreateFromWbAssociation(networkWallbox));
                else
                    await viewmodel.PushWifiPage(WifiPageDto.Create(new NetworkWallboxDto(networkWallbox.Network.CreateDeepCopy(), networkWallbox.Wallbox.CreateDeepCopy())));
            }
            else
                await viewmodel.PushSuccessPage(SuccessPageDto.Create(networkWallbox.Wallbox, networkWallbox.Network, null));
        }

    }
    #endregion

    internal static async Task PushOtaPage(this BaseViewModel viewmodel, DownloadOtaPageDto dto) => await viewmodel.Push<DownloadOtaPage>(dto);

    internal static async Task PushAutoUpdatePage(this BaseViewModel viewmodel, AutoupdatePageDto dto) => await viewmodel.Push<AutoUpdateConfigurationPage>(dto);

    internal static async Task PushSetupThreePhaseMasterSlave(this BaseViewModel viewmodel, ThreePhaseMasterSlaveDto dto ) => await viewmodel.Push<SetupThreePhaseMasterSlavePage>(dto);

    internal static async Task PushSwitchMonoPhaseThreePhasePage(this BaseViewModel viewmodel, SwitchMonoPhaseThreePhaseDto dto) => await viewmodel.Push<SwitchMonoPhaseThreePhasePage>(dto);

    internal static async Task PushSupportPage(this BaseViewModel viewmodel, SupportPageDto dto) => await viewmodel.Push<SupportPage>(dto);

    internal static async Task PushChargingProgrammingPage(this BaseViewModel viewmodel, ChargingProgrammingPageDto dto) => await viewmodel.Push<ChargingProgrammingPage>(dto);

    internal static async Task PushChargingProgrammingSchedulesPage(this BaseViewModel viewmodel, ChargingProgrammingSchedulesPageDto dto) => await viewmodel.Push<ChargingProgrammingSchedulesPage>(dto);

    internal static async Task PushUrbanDiagnosticPage(this BaseViewModel viewmodel, UrbanDiagnosticsPageDto dto) => await viewmodel.Push<UrbanDiagnosticPage>(dto);

    /// <summary>
    /// Returns the string from the generic edit popup; the declared return is nullable, so a null
    /// result has to be handled.
    /// </summary>
    internal static async Task<string?> ShowGenericEditPopup(this BaseViewModel viewmodel, GenericEditPopupDto dto) => await viewmodel.ShowPopupAsync<string,GenericEditPopupViewModel>(dto);

}
