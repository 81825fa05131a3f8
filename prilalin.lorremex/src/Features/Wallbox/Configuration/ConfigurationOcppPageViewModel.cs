/*
 * Drives a page that edits a wallbox's OCPP settings: choosing a charge point operator (CPO), the
 * OCPP server and the OCPP IDs. OnNavigatedTo must run first; it loads the wallbox, network, CPO
 * list and firmware versions from the navigation DTO and gives duplicate CPO display names numeric
 * suffixes. Saving applies the edits to a deep copy of the wallbox. When OCPP is on, the firmware
 * is checked against the chosen CPO's target first and may be updated over OTA. After a successful
 * update, OnNavigatedBack reruns the save, which then ends on the success page or, when OCPP is
 * being switched off, on the auto-update page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.Helpers;
using prilalin.lorremex.common.Interfaces.Models;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Helpers;
using prilalin.lorremex.services.Services;
using Microsoft.Maui.ApplicationModel;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace prilalin.lorremex.Features.Wallbox.Configuration
{
    public partial class ConfigurationOcppPageViewModel : BaseViewModel
    {
        #region Services

        private readonly IBleServiceWrapper _bleServiceWrapper;
        private readonly IOTAService _otaService;
        private readonly IDownloadService _downloadService;
        private readonly IDeviceProfileService _deviceProfileService;
        private readonly IOtaConfigurationService _otaConfigurationService;
        #endregion

        #region Properties
        /// <summary>
        /// Starts as an empty instance, is replaced by the navigation DTO's CPO (which may be null)
        /// and, on each save, by the CPO whose display name matches SelectedCpoDisplayName, or null
        /// when none matches.
        /// </summary>
        public CpoDto CurrentCpo { get; set; }

        [ObservableProperty] private IWallboxDto _wallboxDto;
        [ObservableProperty] private NetworkDto _network;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CurrentCpoDisplayName))]
        private List<CpoDto> _cpoDtos;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CurrentCpoDisplayName))]
        private List<string> _cpoNames;

        [ObservableProperty] private string _selectedCpoDisplayName;
        /// <summary>
        /// Recomputed on read; the attributes on CpoDtos and CpoNames raise its change notification
        /// whenever either list is reassigned.
        /// </summary>
        public string CurrentCpoDisplayName => GetCurrentCpoDisplayName();

        [ObservableProperty] private bool _isOcppMode;
        [ObservableProperty] private bool _isUrban;
        [ObservableProperty] private string _ocppServer;
        [ObservableProperty] private string _ocppId;
        [ObservableProperty] private string _secondaryOcppId;
        /// <summary>
        /// Esp and Stm hold the wallbox's current firmware versions; if either is blank when OCPP
        /// is saved, they are read over BLE first.
        /// </summary>
        [ObservableProperty] private string _esp;
        [ObservableProperty] private string _stm;
        #endregion

        public ConfigurationOcppPageViewModel(
            ISendMessages sender,
            IConnectionService connectionService,
            IBleServiceWrapper bleServiceWrapper,
            IOTAService otaService,
            IDownloadService downloadService,
            IDeviceProfileService deviceProfileService, IOtaConfigurationService otaConfigurationService) : base(sender, connectionService)
        {
            CurrentCpo = new();
            _bleServiceWrapper = bleServiceWrapper;
            _otaService = otaService;
            _downloadService = downloadService;
            _deviceProfileService = deviceProfileService;
            _otaConfigurationService = otaConfigurationService;
        }

        /// <summary>
        /// With concurrent executions disabled, the command cannot be started again while a save is
        /// still running.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task SaveChangesAsync()
        {
            try
            {
                // An offline device gets only a warning and nothing is changed.
                if (IsOffline)
                {
                    await DisplayAlert(Localizator.Instance[nameof(AppResources.Warning)], Localizator.Instance[nameof(AppResources.InternetRequired)], Localizator.Instance[nameof(AppResources.Ok)]);
                    return;
                }

                await InnerSaveChangesCommand();
            }
            catch (Exception e)
            {
                await ManageExceptionAsync(e);
            }
        }

        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task BackAsync()
        {
            await NavigateBack();
        }

        public override async Task NavigateBack()
        {
            // Pop is marshalled onto the UI thread because this can be reached from background
            // continuations such as NormalizeCpos during navigation.
            await MainThread.InvokeOnMainThreadAsync(async () =>
           {
               await Pop();
           });
        }

        /// <summary>
        /// Resolves to true only when the user answers Yes to the firmware-update prompt.
        /// </summary>
        private async Task<bool> PrepareForceUpdate() =>
            await DisplayAlert(AppResources.Warning, AppResources.NeedCpoFwUpdate, AppResources.Yes, AppResources.No);

        private async Task InnerSaveChangesCommand()
        {
            try
            {
                SetBusy();
                // Edits go into this copy, so the displayed WallboxDto keeps its pre-edit values
                // until the copy is handed to the next page.
                var preEditWb = WallboxDto.CreateDeepCopy();

                // Matching by display name relies on NormalizeCpos having made repeated names
                // distinguishable; with no selection this yields null and the OCPP validation
                // below throws.
                CurrentCpo = CpoDtos.Where(x => x.DisplayName == SelectedCpoDisplayName).FirstOrDefault();



                // True means the flow was diverted: the user declined the update, the car is
                // charging, or the OTA update page was pushed. In every one of those cases the
                // save stops here.
                if (IsOcppMode && await UpdateWallboxToCpoVersion(preEditWb))
                    return;

                bool needRestart = false;
                
                // Switching OCPP off clears every urban socket's OCPP ID and hands the copy to the
                // auto-update page instead of the success page.
                if (!IsOcppMode && preEditWb.WallboxAttribute.IsOcppMode)
                {
                    preEditWb.WallboxAttribute.IsOcppMode = IsOcppMode;
                    if (preEditWb.IsUrban())
                        foreach (var socket in ((IUrban)preEditWb).Sockets)
                            socket.OcppId = string.Empty;
                    await PushHelper.PushAutoUpdatePage(this, AutoupdatePageDto.EditFromOcpp(new NetworkWallboxDto(Network, preEditWb)));
                    return;
                }

                // A restart is requested when OCPP is turned on, or when it stays on and the
                // server or main ID differs from the stored values.
                if ((IsOcppMode && !preEditWb.WallboxAttribute.IsOcppMode) ||
                        (IsOcppMode && preEditWb.WallboxAttribute.IsOcppMode && ConfigurationsAreChanged(preEditWb)))
                {
                    needRestart = true;
                }

                // Here OCPP is either on, or it was already off before and stays off; in both
                // cases the entered server and IDs are written into the copy.
                preEditWb.WallboxAttribute.IsOcppMode = IsOcppMode;
                preEditWb.WallboxAttribute.OcppServer = OcppServer;

                if (preEditWb.IsUrban())
                {
                    ((IUrban)preEditWb).PrimarySocket.OcppId = OcppId;
                    ((IUrban)preEditWb).SecondarySocket.OcppId = SecondaryOcppId;
                }
                else
                {
                    preEditWb.WallboxAttribute.OcppId = OcppId;
                }

                // The OTA kind and CPO passed on follow the mode; the CPO is only forwarded with
                // OCPP on.
                var otaType = IsOcppMode
                                ? OtaToAssign.SaftCharge
                                : OtaToAssign.Prilalin;
                CpoDto cpoDto = IsOcppMode ? CurrentCpo : null;
                // Only an urban wallbox with a CPO that needs a restart gets an app-restart
                // command attached to the success page.
                var successPageCommand = WallboxDto.IsUrban() && cpoDto != null && needRestart
                    ? SuccessPageCommandToExecute.Create(DeviceCommand.RestartDeviceApp)
                    : null;
                await PushHelper.PushSuccessPage(this,
                                                SuccessPageDto.Create(preEditWb,
                                                                        Network,
                                                                        needRestart,
                                                                        otaType,
                                                                        cpoDto,
                                                                        successPageCommand));
            }
            catch (Exception exception)
            {
                await ManageExceptionAsync(exception);
            }
            finally
            {
                // Runs on every path, including the early returns, so the busy state is always
                // cleared.
                SetNotBusy();
            }
        }

        #region Ocpp private methods
        /// <summary>
        /// Returns true when the save must stop. Returns false when the firmware already meets the
        /// CPO target (its versions are then copied into preEditWb) or when the device profile is
        /// Linux.
        /// </summary>
        private async Task<bool> UpdateWallboxToCpoVersion(IWallboxDto preEditWb)
        {
            // The ValidationException propagates to InnerSaveChangesCommand's catch and ends the
            // save.
            if (!IsOcppConfigurationComplete(CurrentCpo, OcppServer, OcppId))
                throw new ValidationException(Localizator.Instance[nameof(AppResources.ValidationOcppConfig)]);

            // Looks up the firmware target this CPO defines for the wallbox's serial number.
            var cpoOta = CurrentCpo.GetOtaBySerial(WallboxDto.SerialNumber);

            if (string.IsNullOrWhiteSpace(Esp) || string.IsNullOrWhiteSpace(Stm))
            {
                var cts = new CancellationTokenSource(BleServiceWrapperConsts.MediumCancellationTokenTimeout);
                // The medium timeout bounds the BLE read; any result state other than
                // FwVersionRead aborts the save with an exception.
                var res = await _bleServiceWrapper.ReadFwVersionAsync(cts);

                if (res.State != ChargerServiceState.FwVersionRead)
                    throw new Exception("Read fw error");

                // The versions that were read are cached in both Esp/Stm and WallboxDto, so later
                // saves skip this read.
                SetOtaVersions(res.Result.WallboxAttribute.ESP32, res.Result.WallboxAttribute.StmVersion);
            }

            // An update is needed when OtaHelper does not report the current ESP/STM pair as
            // greater than or equal to the CPO's target pair.
            if (NeedToUpdateWallbox(Esp, Stm, cpoOta))
            {
                // Linux profiles skip this whole branch, so the method returns false without
                // copying versions into preEditWb.
                if (!await _otaConfigurationService.IsLinux(
                                                            DeviceProfileHelper.GetNameBySerialNumber(preEditWb.SerialNumber)))
                {
                    if (!await PrepareForceUpdate())
                        return true;

                    var cts1 = new CancellationTokenSource(BleServiceWrapperConsts.MediumCancellationTokenTimeout);
                    // The EVSE state is checked first so a firmware update never starts while a
                    // charge is in progress; a null result lets the update proceed.
                    var evseStateResult = await _bleServiceWrapper.GetEvseStateAsync(cts1);

                    if (evseStateResult.Result != null &&
                        (evseStateResult.Result.EvseState == EVSEState.Charging ||
                        evseStateResult.Result.EvseState == EVSEState.Charging_CeasingSoon ||
                        evseStateResult.Result.EvseState == EVSEState.Charging_Reduced ||
                        evseStateResult.Result.EvseState == EVSEState.Charging_Reduced_HighTemperature))
                    {
                        await DisplayAlert(
                            Localizator.Instance[nameof(AppResources.Warning)],
                            Localizator.Instance[nameof(AppResources.FwUpdateWhileCharging)],
                            Localizator.Instance[nameof(AppResources.Ok)]);
                        return true;
                    }

                    var profileName = DeviceProfileHelper.GetNameBySerialNumber(WallboxDto.SerialNumber);
                    // Fetches the CPO's OTA package for this device profile, forces its download,
                    // then opens the modal update page with the target versions. When that page
                    // returns successfully, OnNavigatedBack continues the save.
                    var downloadResult = await _otaService.GetCpoOtaDetail(CurrentCpo.Name, profileName);

                    await _downloadService.ForceDownloadOta(downloadResult, DownloadTrigger.Ocpp);
                    var id = await _deviceProfileService.GetDeviceProfileIdAsync(WallboxDto.SerialNumber);
                    await PushHelper.PushModalWallboxUpdatePage(this, UpdateOtaDto.Create(WallboxDto.SerialNumber, id, cpoOta.VersionEsp, cpoOta.VersionStm));
                    return true;
                }
            }
            else
            {
                // Firmware already meets the target, so the known versions are carried into the
                // copy that will be saved.
                preEditWb.WallboxAttribute.ESP32 = Esp;
                preEditWb.WallboxAttribute.StmVersion = Stm;
            }

            return false;
        }

        /// <summary>
        /// OCPP on needs a provider, a server and the main OCPP ID; a blank or whitespace-only
        /// field is refused. The server is not checked for a URL form.
        /// </summary>
        public static bool IsOcppConfigurationComplete(CpoDto cpo, string ocppServer, string ocppId) =>
            cpo != null && !string.IsNullOrWhiteSpace(ocppServer) && !string.IsNullOrWhiteSpace(ocppId);

        private static bool NeedToUpdateWallbox(string esp, string stm, OtaDto cpoOta) => !OtaHelper.IsGreaterOrEqualOtaVersion(esp, stm, cpoOta.VersionEsp, cpoOta.VersionStm);
        
        /// <summary>
        /// Compares only the server and the main OCPP ID with the stored values; the secondary
        /// socket ID is not part of this check.
        /// </summary>
        private bool ConfigurationsAreChanged(IWallboxDto preEditWb)
        {
            return preEditWb.WallboxAttribute.OcppServer != OcppServer
            || preEditWb.WallboxAttribute.OcppId != OcppId;
        }

        /// <summary>
        /// Returns an empty string when there is no current CPO or it has no Name; otherwise it
        /// returns the DisplayName of the first list entry with the same Name.
        /// </summary>
        private string GetCurrentCpoDisplayName()
        {
            if (CurrentCpo == null || CurrentCpo.Name == null)
                return "";

            return CpoDtos.Where(x => x.Name.Equals(CurrentCpo.Name)).FirstOrDefault().DisplayName;
        }

        /// <summary>
        /// With an empty or missing list, the user is warned and the page navigates back, and
        /// CpoNames is left unchanged.
        /// </summary>
        private async Task NormalizeCpos()
        {
            if (!CpoDtos.SafeAny())
            {
                await DisplayAlert(
                    Localizator.Instance[nameof(AppResources.Warning)],
                    Localizator.Instance[nameof(AppResources.NoOcppProvidersFound)],
                    Localizator.Instance[nameof(AppResources.Ok)]);
                await NavigateBack();
                return;
            }

            List<string> provDisplayNames = new();
            Dictionary<string, int> groupedDisplayNames = new();

            foreach (CpoDto cpo in CpoDtos)
            {
                // Each name's count starts at 2 and rises by one per extra occurrence, so a unique
                // name keeps 2 and three entries named A give 4.
                if (groupedDisplayNames.ContainsKey(cpo.DisplayName)) groupedDisplayNames[cpo.DisplayName]++;
                else groupedDisplayNames[cpo.DisplayName] = 2;
            }

            // The filter is evaluated lazily, per item, against the decreasing count. For three
            // entries named A (count 4), the first becomes "A (3)" and the second "A (2)"; the
            // count is then 2, so the third stays "A".
            foreach (CpoDto curCpo in CpoDtos.Where(cpo => groupedDisplayNames[cpo.DisplayName] > 2))
            {
                groupedDisplayNames[curCpo.DisplayName]--;
                curCpo.DisplayName = $"{curCpo.DisplayName} ({groupedDisplayNames[curCpo.DisplayName]})";
            }

            foreach (CpoDto cpo in CpoDtos)
                provDisplayNames.Add(cpo.DisplayName);

            // Assigning the new list also raises the change notification for
            // CurrentCpoDisplayName.
            CpoNames = provDisplayNames;
        }

        /// <summary>
        /// Keeps the displayed wallbox and the Esp/Stm fields used by the save in step.
        /// </summary>
        private void SetOtaVersions(string esp, string stm)
        {
            WallboxDto.WallboxAttribute.ESP32 = esp;
            Esp = esp;
            WallboxDto.WallboxAttribute.StmVersion = stm;
            Stm = stm;
        }

        #endregion


        public override async Task OnNavigatedTo(object parameters)
        {
            try
            {
                // A parameter of another type throws here and is handled by ManageExceptionAsync.
                var dto = (ConfigurationOcppDto)parameters;
                WallboxDto = dto.NetworkWallbox.Wallbox;
                IsOcppMode = WallboxDto.WallboxAttribute.IsOcppMode;
                OcppServer = WallboxDto.WallboxAttribute.OcppServer;
                OcppId = WallboxDto.WallboxAttribute.OcppId;
                if (WallboxDto.IsUrban())
                    SecondaryOcppId = ((IUrban)WallboxDto).SecondarySocket.OcppId;
                Network = dto.NetworkWallbox.Network;

                var dtosCopy = dto.Cpos;
                // A new list is built so that later reassignments of CpoDtos never touch the DTO's
                // own list object.
                var copyDtos = new List<CpoDto>(dtosCopy.Count);
                copyDtos.AddRange(dtosCopy);
                CpoDtos = copyDtos;

                Esp = dto.EspVersion;
                Stm = dto.StmVersion;
                // Normalization runs before the selection is taken from dto.CurrentCpo, so the
                // selected name is read after any suffix renaming.
                await NormalizeCpos();
                CurrentCpo = dto.CurrentCpo;
                if (dto.CurrentCpo != null)
                {
                    SelectedCpoDisplayName = dto.CurrentCpo.DisplayName;
                }
                IsUrban = WallboxDto.IsUrban();
            }
            catch (Exception ex)
            {
                await ManageExceptionAsync(ex);
            }
        }

        public override async Task OnNavigatedBack(object parameters)
        {
            // Only a successful UpdateOtaDto resumes the save. The new versions are stored first,
            // so the rerun skips the BLE read and passes the firmware check if they meet the
            // target.
            if (parameters is UpdateOtaDto dto && dto.IsSuccessfully)
            {
                SetOtaVersions(dto.EspVersion, dto.StmVersion);

                // Waits half a second before the save is run again.
                await Task.Delay(500);

                await InnerSaveChangesCommand();
            }
        }

    }
}
