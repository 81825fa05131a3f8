/*
 * Base view model for a wallbox configuration screen. It resolves its services from the app's
 * service provider and holds the network and wallbox being shown. It exposes open and delete
 * commands that check connectivity and the BlockOpenPage flag, then hand the real work to abstract
 * methods that subclasses implement. The two reload methods act only when the given identifier
 * matches the loaded network or wallbox. They fetch fresh data and then call
 * LoadConfigurationAsync so the subclass can rebuild its state.
 */
namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews.ConfigurationViewModels
{
    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.Input;
    using prilalin.lorremex.BLE.ConnectionWrapper;
    using prilalin.lorremex.common.Dtos;
    using prilalin.lorremex.common.Dtos.Types;
    using prilalin.lorremex.common.Extensions;
    using prilalin.lorremex.common.Interfaces;
    using prilalin.lorremex.common.Interfaces.Models;
    using prilalin.lorremex.Localizations;
    using prilalin.lorremex.services.Services;
    using Microsoft.Extensions.Logging;
    using Microsoft.Maui;
    using Serilog;

    public abstract partial class BaseConfigurationViewModel<T> : ObservableObject
        where T : IConfigurationViewModel
    {
        /// <summary>
        /// These services are looked up once, when the object is constructed, so the platform
        /// application and its service provider must already exist by then.
        /// </summary>
        protected readonly ILogger<T> _logger = IPlatformApplication.Current.Services.GetService<ILogger<T>>();
        protected readonly IMainThread _mainThread = IPlatformApplication.Current.Services.GetService<IMainThread>();
        protected readonly ICpoService _cpoService = IPlatformApplication.Current.Services.GetService<ICpoService>();
        protected readonly IBleServiceWrapper _bleServiceWrapper = IPlatformApplication.Current.Services.GetService<IBleServiceWrapper>();
        protected readonly IWallboxService _wallboxService = IPlatformApplication.Current.Services.GetService<IWallboxService>();
        protected readonly INetworkService _networkService = IPlatformApplication.Current.Services.GetService<INetworkService>();
        protected readonly IWallboxCommandsCompatibilityService _deviceCommandsCompatibilityService =
            IPlatformApplication.Current.Services.GetService<IWallboxCommandsCompatibilityService>();

        /// <summary>
        /// BlockOpenPage is true while a page push is in progress. Changing it raises change
        /// notifications for the three derived flags, so bindings to them refresh at the same time.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(
            nameof(NotBlockOpenPage),
            nameof(CanPushAutoUpdatePage),
            nameof(CanPushEditPage)
        )]
        private bool _blockOpenPage;

        /// <summary>
        /// All three flags currently evaluate to the same value, !BlockOpenPage. They are kept as
        /// separate names because different commands use them as their CanExecute conditions.
        /// </summary>
        protected bool NotBlockOpenPage => !BlockOpenPage;
        protected bool CanPushAutoUpdatePage => !BlockOpenPage;
        protected bool CanPushEditPage => !BlockOpenPage;

        [ObservableProperty]
        private NetworkDto? _networkDto;

        /// <summary>
        /// Replacing the wallbox raises notifications for the derived OCPP flag and for both SCC
        /// limit names. The SCC limit values themselves are set elsewhere.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(
            nameof(SccLimitInWattMonophase),
            nameof(SccLimitInWattThreephase),
            nameof(IsOcppMode)
        )]
        private IWallboxDto? _wallboxDto;

        [ObservableProperty]
        private bool _isCharging;

        [ObservableProperty]
        private string? _sccLimitInWattMonophase;

        [ObservableProperty]
        private string? _sccLimitInWattThreephase;

        /// <summary>
        /// This is false when there is no wallbox or the wallbox has no attribute, so a half-loaded
        /// DTO never reports OCPP mode.
        /// </summary>
        public bool IsOcppMode => WallboxDto is { WallboxAttribute: not null } &&
                                  WallboxDto.WallboxAttribute.IsOcppMode;

        /// <summary>
        /// The binding context of whatever Shell page is current at construction is cast to
        /// BaseViewModel. This object must therefore be created while such a page is displayed, or
        /// the cast fails.
        /// </summary>
        protected readonly BaseViewModel _baseVm = (BaseViewModel)Shell.Current.CurrentPage.BindingContext;
        protected readonly IEvseService _evseService = IPlatformApplication.Current.Services.GetService<IEvseService>();

        /// <summary>
        /// Subclasses decide what editing is allowed. This method simply re-runs that decision
        /// whenever connectivity changes.
        /// </summary>
        public async Task OnConnectivityChangeAsync()
        {
            await SetEditPermission();
        }

        public async Task ReloadNetworkAsync(string networkUid)
        {
            try
            {
                // The comparison is ordinal and case-sensitive. For example, a notification for
                // "ab12" is ignored when the loaded network's Uid is "AB12".
                if (string.IsNullOrWhiteSpace(networkUid) || !networkUid.Equals(NetworkDto.Uid))
                {
                    return;
                }

                // The fetch and the reload both run on the main thread, so the property change
                // notifications and any UI work in LoadConfigurationAsync happen there. No
                // charging state is passed, so LoadConfigurationAsync receives null.
                await _mainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        NetworkDto = await _networkService.GetNetworkByUid(NetworkDto.Uid);
                        await LoadConfigurationAsync();
                    }
                );
            }
            catch (Exception e)
            {
                await _baseVm.ManageExceptionAsync(e);
            }
        }

        /// <summary>
        /// With AllowConcurrentExecutions set to false, the generated command cannot start again
        /// while a previous run is still pending.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = false, CanExecute = nameof(NotBlockOpenPage))]
        private async Task OpenWallboxConfig()
        {
            await InnerOpenWallboxConfigAsync();
        }

        [RelayCommand(AllowConcurrentExecutions = false, CanExecute = nameof(NotBlockOpenPage))]
        private async Task OpenBlockPage()
        {
            await InnerOpenBlockPageAsync();
        }

        [RelayCommand(AllowConcurrentExecutions = false, CanExecute = nameof(CanPushEditPage))]
        private async Task OpenOcppConfigPage()
        {
            try
            {
                // The offline check happens before busy is set. This early return still passes
                // through the finally block, which resets BlockOpenPage and calls SetNotBusy.
                if (_baseVm.IsOffline)
                {
                    await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["InternetRequired"], Localizator.Instance["Ok"]);
                    return;
                }

                // BlockOpenPage is raised for the whole navigation, which also disables the other
                // commands whose CanExecute reads BlockOpenPage.
                _baseVm.SetBusy();
                BlockOpenPage = true;

                await InnerOpenOcppConfigPage();
            }
            catch (Exception e)
            {
                await _baseVm.ManageExceptionAsync(e, true);
            }
            finally
            {
                BlockOpenPage = false;
                _baseVm.SetNotBusy();
            }
        }

        [RelayCommand(AllowConcurrentExecutions = false, CanExecute = nameof(CanPushEditPage))]
        private async Task OpenWifiPage()
        {
            try
            {
                // Unlike the OCPP page, this path sets neither busy nor BlockOpenPage around the
                // subclass call.
                if (_baseVm.IsOffline)
                {
                    await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["InternetRequired"], Localizator.Instance["Ok"]);
                    return;
                }

                await OpenWifiPageAsync();
            }
            catch (Exception e)
            {
                await _baseVm.ManageExceptionAsync(e, true);
            }
        }

        [RelayCommand(AllowConcurrentExecutions = false, CanExecute = nameof(CanPushEditPage))]
        private async Task OpenPowerManagementPage()
        {
            await InnerOpenPowerManagementPageAsync();
        }

        [RelayCommand(AllowConcurrentExecutions = false, CanExecute = nameof(NotBlockOpenPage))]
        private async Task OpenSuperadminConfigurationPage()
        {
            await InnerSuperadminConfigurationPageAsync();
        }

        [RelayCommand(AllowConcurrentExecutions = false, CanExecute = nameof(NotBlockOpenPage))]
        private async Task OpenConfigurationPage()
        {
            await InnerConfigurationPageAsync();
        }

        [RelayCommand(AllowConcurrentExecutions = false, CanExecute = nameof(NotBlockOpenPage))]
        private async Task OpenWallboxDetailsPage()
        {
            await InnerWallboxDetailsPageAsync();
        }

        [RelayCommand(AllowConcurrentExecutions = false, CanExecute = nameof(CanPushAutoUpdatePage))]
        private async Task OpenAutoupdatePage()
        {
            // There is no try/catch here, so any exception from the subclass method leaves this
            // command unhandled at this level.
            if (_baseVm.IsOffline)
            {
                await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["InternetRequired"], Localizator.Instance["Ok"]);
                return;
            }

            await InnerPushAutoUpdatePageAsync();
        }

        /// <summary>
        /// This command has no CanExecute condition, so BlockOpenPage does not disable it. Only the
        /// offline check can stop it.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task DeleteWallbox()
        {
            if (_baseVm.IsOffline)
            {
                await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["InternetRequired"], Localizator.Instance["Ok"]);
                return;
            }

            await InnerDeleteWallboxAsync();
        }

        public async Task ReloadWallboxAsync(string serialNumber)
        {
            try
            {
                // The same ordinal match is used, this time on the serial number. Updates for
                // other stations return without doing anything.
                if (string.IsNullOrWhiteSpace(serialNumber) || !serialNumber.Equals(WallboxDto.SerialNumber))
                {
                    return;
                }

                // A lookup that gives null keeps the station the screen shows.
                var wallbox = await _evseService.GetEvseBySerialNumberAsync(serialNumber, true);

                if (wallbox is not null)
                {
                    WallboxDto = wallbox;
                    // The charging state comes from the fetched wallbox's last status. It is
                    // stored, then passed on so the subclass loads its configuration with a known
                    // charging state.
                    IsCharging = WallboxDto.WallboxAttribute.LastStatus.IsCharging();
                    await LoadConfigurationAsync(IsCharging);
                }
            }
            catch (Exception e)
            {
                // Exceptions here go to the base view model with false, while the page-opening
                // commands pass true.
                await _baseVm.ManageExceptionAsync(e, false);
            }
        }

        /// <summary>
        /// isCharging is null when the caller has no fresh charging state, as in
        /// ReloadNetworkAsync.
        /// </summary>
        public abstract Task LoadConfigurationAsync(bool? isCharging = null);
        protected abstract Task SetEditPermission();

        /// <summary>
        /// Each command above delegates to one of these hooks after its own connectivity and
        /// blocking checks have passed.
        /// </summary>
        protected abstract Task InnerOpenWallboxConfigAsync();
        protected abstract Task InnerOpenBlockPageAsync();
        protected abstract Task InnerOpenOcppConfigPage();
        protected abstract Task OpenWifiPageAsync();
        protected abstract Task InnerOpenPowerManagementPageAsync();
        protected abstract Task InnerSuperadminConfigurationPageAsync();
        protected abstract Task InnerConfigurationPageAsync();
        protected abstract Task InnerWallboxDetailsPageAsync();
        protected abstract Task InnerPushAutoUpdatePageAsync();
        protected abstract Task InnerDeleteWallboxAsync();

        internal async Task ShowDisconnectCableAlert()
        {
            var message = Localizator.Instance["DisconnectCable"];

            // Only a Master network gets its own message. Every other network type keeps the
            // default "DisconnectCable" text.
            switch (NetworkDto.NetworkAttributeDto.NetworkType)
            {
                case NetworkType.Master:
                    message = Localizator.Instance["DisconnectCableMaster"];
                    break;
            }

            await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"], message, Localizator.Instance["Ok"]);
        }
    }
}
