/*
 * Base view model for the app's MAUI pages. It tracks busy, offline, syncing, downloading and
 * BLE-connection flags; these drive a shared loading popup and whether the nav bar shows. It wraps
 * navigation and popups, and turns exceptions into localized alerts. It also runs one cancellable
 * BLE connection at a time. The constructor with services subscribes to four message types, and
 * the pop and back methods remove those subscriptions. Busy changes go through SetBusy and
 * SetNotBusy, which queue work on the main thread and also send tab bar enable or disable
 * messages.
 */
using System.Net;

using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Components.Loader;
using prilalin.lorremex.PrilalinServices;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Features.Favorites;
using prilalin.lorremex.Features.Home;
using prilalin.lorremex.Features.Network;
using prilalin.lorremex.Features.Network.User;
using prilalin.lorremex.Features.User;
using prilalin.lorremex.Features.Wallbox.Details;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using prilalin.lorremex.repositories;

using Microsoft.Maui.Networking;

using ConnectivityChangedEventArgs = Microsoft.Maui.Networking.ConnectivityChangedEventArgs;
using Application = Microsoft.Maui.Controls.Application;
using Page = Microsoft.Maui.Controls.Page;

namespace prilalin.lorremex;

public partial class BaseViewModel : ObservableObject, IPrilalinViewModel, INavigableTo, INavigableBack
{
    protected readonly ILogger _logger;
    protected readonly IConnectionService ConnectionService;
    protected readonly ISendMessages _sender;
    /// <summary>
    /// Taken from the app-wide service container in the constructor rather than passed in, so
    /// subclasses never supply it.
    /// </summary>
    private readonly INavigationService _navigationService;

    /// <summary>
    /// Setting this runs OnIsBusyChanged, which opens or closes the loading popup stored on App.
    /// </summary>
    [ObservableProperty] private bool isBusy;
    /// <summary>
    /// Each flag tagged with ShouldShowNavBar also raises a change for that computed property, so
    /// bindings re-read it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShouldShowNavBar))] private bool isOffline;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShouldShowNavBar))] private bool isSyncing;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShouldShowNavBar))] private bool isDownloading;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShouldShowNavBar))] private bool isConnectingWithBle;
    [ObservableProperty] private bool isInConnectionProcess;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ShouldShowNavBar))]
    private bool _hasBackButton = true;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShouldShowNavBar))] private bool _hasTitleView;
    /// <summary>
    /// True if any one flag is set. For example, with HasBackButton false and IsOffline true, the
    /// bar still shows so the offline state can be seen.
    /// </summary>
    public bool ShouldShowNavBar => HasBackButton || IsOffline || IsSyncing || IsDownloading || IsConnectingWithBle  || HasTitleView;
    /// <summary>
    /// Created anew on each ConnectToDevice call and disposed when it ends. AbortConnection cancels
    /// it while a connection is in progress.
    /// </summary>
    private CancellationTokenSource ConnectionCancellationTokenSource { get; set; }

    /// <summary>
    /// Sets no services and subscribes to no messages; members that use _sender,
    /// _navigationService, _logger or ConnectionService rely on the other constructor.
    /// </summary>
    public BaseViewModel()
    {
    }
    
    public BaseViewModel(ISendMessages sender, IConnectionService connectionService, ILogger logger = null)
    {
        ConnectionService = connectionService;
        _sender = sender;
        _navigationService = IPlatformApplication.Current.Services.GetService<INavigationService>();

        // Read once here; after this, InternetStatus messages refresh it.
        IsOffline = ConnectionService.IsDisconnected();
        // If no logger is passed, one typed to BaseViewModel is resolved from the container.
        _logger = logger ?? IPlatformApplication.Current.Services.GetService<ILogger<BaseViewModel>>();

        // These subscriptions last until UnsubscribeBaseEvents runs, which Pop, PopToRoot,
        // NavigateBack and BackToDashboardPage call.
        SubscribeToEvents();
    }

    /// <summary>
    /// App.LoadingView is one popup shared by all view models. It is created only when none exists,
    /// so two busy view models never stack popups, and any view model going not-busy closes it.
    /// </summary>
    partial void OnIsBusyChanged(bool value)
    {
        if (value)
        {
            if (App.LoadingView is null)
            {
                App.LoadingView = new LoadingView();
                Shell.Current.ShowPopup(App.LoadingView);
            }
        }
        else
        {
            // Errors from Close are swallowed, and the reference is always cleared so the next
            // busy state builds a fresh popup.
            try
            {
                App.LoadingView?.Close();
            }
            catch
            {
            }
            finally
            {
                App.LoadingView = null;
            }
        }
    }

    /// <summary>
    /// Busy is cleared before navigating so the loader does not stay over the new page.
    /// Subscriptions are kept because this page stays on the stack.
    /// </summary>
    public async Task Push<T>(object data = null) where T : Page
    {
        IsBusy = false;
        await _navigationService.GoToAsync<T>(data);
    }

    /// <summary>
    /// Unsubscribes first so this view model stops reacting to messages once its page leaves.
    /// </summary>
    public async Task Pop(object data = null)
    {
        UnsubscribeBaseEvents();
        await _navigationService.GoBackAsync(data);
    }

    /// <summary>
    /// Unsubscribes every page on the stack, not only this one. Each non-null page's BindingContext
    /// is cast to BaseViewModel, so a page bound to anything else throws InvalidCastException here.
    /// </summary>
    public async Task PopToRoot()
    {
        UnsubscribeBaseEvents();
        var navigationStack = Shell.Current.Navigation.NavigationStack;
        foreach (var page in navigationStack)
        {
            if (page is not null)
            {
                ((BaseViewModel)page.BindingContext).UnsubscribeBaseEvents();
            }
        }

        await _navigationService.PopToRootAsync();
    }

    public async Task<T> ShowPopupAsync<T, TViewModel>(object data = null)
        where T : class
        where TViewModel : BasePopupViewModel
    {
        return await _navigationService.ShowPopupAsync<T, TViewModel>(data);
    }

    public async Task ShowPopupAsync<TViewModel>(object data = null)
        where TViewModel : BasePopupViewModel
    {
        await _navigationService.ShowPopupAsync<TViewModel>(data);
    }

    /// <summary>
    /// Virtual so subclasses can change back behavior. The nav bar command and ManageExceptionAsync
    /// with forceReturn both come here.
    /// </summary>
    public virtual async Task NavigateBack()
    {
        UnsubscribeBaseEvents();
        await _navigationService.GoBackAsync();
    }

    /// <summary>
    /// The RelayCommand generator exposes this as a command. With AllowConcurrentExecutions false,
    /// the command cannot run again until the previous task completes.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    protected virtual Task Appearing()
    {
        return Task.CompletedTask;
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    protected virtual Task Disappearing()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Presses are ignored while busy, so the user cannot leave mid-operation.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task NavBarBackButtonAsync()
    {
        if (!IsBusy)
        {
            await NavigateBack();
        }
    }

    public virtual async Task OnNavigatedTo(object parameters)
    {
        await Task.CompletedTask;
    }

    public virtual async Task OnNavigatedBack(object parameters)
    {
        await Task.CompletedTask;
    }

    /// <summary>
    /// The confirm button returns true and opens the OTA download page with the given devices;
    /// cancel leaves the page as it is.
    /// </summary>
    protected async Task DisplayDownloadAvailabilityAlert(IEnumerable<DevicesUpdatesDto> dtos)
    {
        if (!await DisplayAlert(Localizator.Instance[LocConsts.Warning],
                Localizator.Instance[LocConsts.UpdatesAvailable], Localizator.Instance["UpdatesAvailable_DownloadNow"], Localizator.Instance[LocConsts.UpdatesAvailable_UpdateLater]))
        {
            return;
        }

        await PushHelper.PushOtaPage(this, DownloadOtaPageDto.Create(dtos));
    }

    /// <summary>
    /// Waits 500 ms before showing the dialog, which outlasts the two 50 ms delays queued by
    /// SetNotBusy.
    /// </summary>
    public static async Task DisplayAlert(string title, string text, string confirmButtonText)
    {
        await AddDelayForSetNotBusyAsync(500);
        await Shell.Current.DisplayAlert(title, text, confirmButtonText);
    }
    
    public static async Task<bool> DisplayAlert(string title, string text, string confirmButtonText, string cancelButtonText)
    {
        await AddDelayForSetNotBusyAsync(500);
        return await Shell.Current.DisplayAlert(title, text, confirmButtonText, cancelButtonText);
    }
    
    protected static async Task<string> DisplayActionSheet(string title, string cancel, string destruction, string[] buttons)
    {
        await AddDelayForSetNotBusyAsync(500);
        return await Shell.Current.DisplayActionSheet(title, cancel, destruction, buttons);
    }

    /// <summary>
    /// With forceReturn the page is left once the user has seen the alert, for a page that cannot
    /// work without what failed.
    /// </summary>
    public async Task ManageExceptionAsync(Exception e, bool showAlert = true, bool trackError = true, bool forceReturn = false)
    {
        // Runs on the main thread because it shows dialogs; the caller's thread may be a
        // background one.
        await MainThread.InvokeOnMainThreadAsync( async () =>
        {
            if (trackError)
            {
                _logger.LogError(e, "An error has occured");
            }

            if (showAlert)
            {
                // Cases are tested top to bottom and the first match wins. Any exception type not
                // listed gets the generic try-again message.
                switch (e)
                {
                    case MissingCacheException:
                        await DisplayAlert(Localizator.Instance[LocConsts.Warning], 
                            Localizator.Instance[LocConsts.MissingCache], Localizator.Instance[LocConsts.Ok]);
                        break;

                    case ValidationException validationException:
                        await DisplayAlert(Localizator.Instance[LocConsts.Warning], 
                            validationException.Message, Localizator.Instance[LocConsts.Ok]);
                        break;

                    // Both title and text come from the first error code only; see
                    // TitleBasedOnErrorCode and LocalizeApiError.
                    case ApiException apiException:
                        await DisplayAlert(TitleBasedOnErrorCode(apiException.ErrorCodes), LocalizeApiError(apiException.ErrorCodes), Localizator.Instance[LocConsts.Ok]);
                        break;

                    case ConnectivityException:
                    // A parallel loop's AggregateException counts as a connectivity problem only
                    // when its inner exception is a WebException. Others fall to the default message.
                    case AggregateException parallelForEachException when parallelForEachException.InnerException is WebException:
                        await DisplayAlert(Localizator.Instance[LocConsts.Warning], 
                            Localizator.Instance[LocConsts.InternetRequired], Localizator.Instance[LocConsts.Ok]);
                        break;

                    case AuthenticatonException authenticatonException:
                        await DisplayAlert(Localizator.Instance[LocConsts.Warning], 
                            string.Format(Localizator.Instance[LocConsts.AuthError], authenticatonException.Message), 
                            Localizator.Instance[LocConsts.Ok]);
                        break;

                    case TimeoutException timeoutException:
                        await DisplayAlert(Localizator.Instance[LocConsts.Warning], 
                            string.Format(Localizator.Instance[LocConsts.Timeout], timeoutException.Message), Localizator.Instance[LocConsts.Ok]);
                        break;

                    default:
                        await DisplayAlert(Localizator.Instance[LocConsts.Warning], 
                            Localizator.Instance[LocConsts.TryAgainLater], Localizator.Instance[LocConsts.Ok]);
                        break;
                }
            }
        });

        // Runs after the alert task completes, so the user sees the message before the page
        // closes.
        if (forceReturn)
        {
            await NavigateBack();
        }
    }
    
    /// <summary>
    /// If neither flag is set on entry, returns true with no alert. Otherwise the alert repeats on
    /// each Retry until message handlers clear both flags; Cancel returns false.
    /// </summary>
    protected async Task<bool> CheckIsConnectedWithRetryAlert(string message)
    {
        while (IsOffline || IsSyncing)
        {
            if (!await DisplayAlert(Localizator.Instance[LocConsts.Warning], message, Localizator.Instance["Retry"],
                    Localizator.Instance["Cancel"]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns at once; the work runs later on the main thread. The tab bar is blocked before
    /// IsBusy is set. Thread.Sleep holds the UI thread for 50 ms before and after.
    /// </summary>
    public void SetBusy()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            Thread.Sleep(50);
            BlockTabBar();
            IsBusy = true;
            Thread.Sleep(50);
        });
    }

    /// <summary>
    /// Mirrors SetBusy in reverse order, but awaits Task.Delay, so the UI thread is not held during
    /// the pauses.
    /// </summary>
    public void SetNotBusy()
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Task.Delay(50);
            UnblockTabBar();
            IsBusy = false;
            await Task.Delay(50);
        });
    }

    /// <summary>
    /// The payload is bool.ToString(), that is "True" here and "False" in UnblockTabBar.
    /// </summary>
    public void BlockTabBar()
    {
        _sender.SendMessage(this,
            TabMessage<string>.Create(GetType(), true.ToString(), TabMessages.EnableDisalbeTabBar));
    }

    public void UnblockTabBar()
    {
        _sender.SendMessage(this,
            TabMessage<string>.Create(GetType(), false.ToString(), TabMessages.EnableDisalbeTabBar));
    }

    /// <summary>
    /// A stored BLE device id is preferred; otherwise the request is built from the serial number
    /// alone. The Guid constructor throws FormatException if the stored id is not a valid Guid
    /// string.
    /// </summary>
    public static async Task<ConnectBleRequest> CreateConnectionRequest(IWallboxRepository wallboxRepository, string serialNumber, bool fwCheck = false)
    {
        var wallbox = await wallboxRepository.GetFromSerialNumberAsync(serialNumber);
        if (wallbox is not null && !string.IsNullOrWhiteSpace(wallbox.BleDeviceId))
        {
            return ConnectBleRequest.FromBleDeviceId(new Guid(wallbox.BleDeviceId), serialNumber, fwCheck);
        }

        return ConnectBleRequest.FromSerialNumber(serialNumber, fwCheck);
    }
    
    /// <summary>
    /// A known device gets the known-device timeout, any other the long timeout. If ConnectAsync
    /// throws, including on cancellation, the exception becomes a result with HasErrors set and the
    /// message in Result and ErrorMessage.
    /// </summary>
    public async Task<BleServiceResult<string>> ConnectToDevice(IBleServiceWrapper bleServiceWrapper, ConnectBleRequest bleRequest)
    {
        IsInConnectionProcess = true;

        try
        {
            ConnectionCancellationTokenSource = bleRequest.IsKnownDevice
                                                    ? new CancellationTokenSource(
                                                        BleServiceWrapperConsts
                                                            .KnownDeviceConnectionCancellationTokenTimeout)
                                                    : new CancellationTokenSource(
                                                        BleServiceWrapperConsts.LongCancellationTokenTimeout);
            return await bleServiceWrapper.ConnectAsync(bleRequest, ConnectionCancellationTokenSource.Token);
        }
        catch (Exception e)
        {
            return new BleServiceResult<string>()
            {
                HasErrors = true,
                State = ChargerServiceState.ChargingEnded,
                Result = e.Message,
                ErrorMessage = e.Message
            };
        }
        finally
        {
            // IsInConnectionProcess goes false right after, so a later AbortConnection returns at
            // its first check and does not touch the disposed source.
            ConnectionCancellationTokenSource.Dispose();
            IsInConnectionProcess = false;
        }
    }
    
    /// <summary>
    /// Does nothing when no connection is running or cancellation was already requested. Any error
    /// from Cancel is logged, not thrown.
    /// </summary>
    public void AbortConnection()
    {
        if (!IsInConnectionProcess)
        {
            return;
        }

        try
        {
            if (ConnectionCancellationTokenSource is null or { IsCancellationRequested: true })
            {
                return;
            }

            ConnectionCancellationTokenSource.Cancel();
        }
        catch (Exception e)
        {
            _logger.LogError("{@Exception}",e);
        }
    }

    /// <summary>
    /// Called after IsOffline is refreshed on each InternetStatus message. The default does
    /// nothing.
    /// </summary>
    protected virtual void OnConnectivityChange(ConnectivityChangedEventArgs e)
    {
    }

    private void SubscribeToEvents()
    {
        // The payload must be "True" or "False" in any case, or bool.Parse throws. Sync start
        // makes the page busy and sync end clears it.
        _sender.Subscribe<SyncMessage<string>>(this, m =>
        {
            if (m.Message == SyncMessages.SyncRequestStatus)
            {
                IsSyncing = bool.Parse(m.Payload);
                if (IsSyncing)
                {
                    SetBusy();
                }
                else
                {
                    SetNotBusy();
                }
            }
        });

        // Acts only when this view model is bound to the top page. That page is the last on the
        // navigation stack, or Shell's CurrentPage if the stack is null. Its type must also be on
        // the allowed list, so only one view model answers and no alert interrupts other pages.
        _sender.Subscribe<SyncMessage>(this, async m =>
        {
            if (m.Message == SyncMessages.IncomingDownloadRequest)
            {
                try
                {
                    var currentPage = Shell.Current.Navigation.NavigationStack?.LastOrDefault() ?? Shell.Current?.CurrentPage;
                    if (currentPage is null || currentPage.BindingContext != this || !CanDisplayDownloadAvailabilityAlert(currentPage))
                    {
                        return;
                    }

                    IEnumerable<DevicesUpdatesDto> updateableDevices = await IPlatformApplication.Current.Services.GetService<IOTAService>().GetDevicesUpdates();
                    // The alert is shown only if at least one device has an update not yet
                    // downloaded.
                    if (updateableDevices.SafeAny(x => !x.IsAlreadyDownloaded))
                    {
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            await DisplayDownloadAvailabilityAlert(updateableDevices);
                        });
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError("{@Exception}", e);
                }
            }
        });

        // IsOffline is re-read from the connection service instead of the message payload; the
        // payload goes only to the subclass hook.
        _sender.Subscribe<NetworkMessage<ConnectivityChangedEventArgs>>(this, m =>
        {
            if (m.Message == NetworkMessages.InternetStatus)
            {
                IsOffline = ConnectionService.IsDisconnected();
                OnConnectivityChange(m.Payload);
            }
        });

        _sender.Subscribe<NetworkMessage<string>>(this, m =>
        {
            if (m.Message == NetworkMessages.DownloadStatus)
            {
                IsDownloading = bool.Parse(m.Payload);
            }
        });
    }

    /// <summary>
    /// Must match the four Subscribe calls in SubscribeToEvents one for one, or a popped view model
    /// keeps getting messages.
    /// </summary>
    public void UnsubscribeBaseEvents()
    {
        _sender.Unsubscribe<SyncMessage<string>>(this);
        _sender.Unsubscribe<SyncMessage>(this);
        _sender.Unsubscribe<NetworkMessage<ConnectivityChangedEventArgs>>(this);
        _sender.Unsubscribe<NetworkMessage<string>>(this);
    }

    /// <summary>
    /// Matches on the type name only, so a subclass of a listed page with its own name returns
    /// false.
    /// </summary>
    private static bool CanDisplayDownloadAvailabilityAlert(Page currentPage)
    {
        return currentPage.GetType().Name switch
        {
            nameof(FavoritesPage) => true,
            nameof(HomePage) => true,
            nameof(UserPage) => true,
            nameof(NetworkPage) => true,
            nameof(AddRfidPage) => true,
            nameof(WallboxPage) => true,
            nameof(NetworkMemberPage) => true,
            nameof(NetworkMemberDetailPage) => true,
            nameof(NewNetworkMemberPage) => true,
            nameof(RfidDetailPage) => true,
            _ => false
        };
    }

    /// <summary>
    /// Only the first code counts. Both deletion codes map to the same localized title, and any
    /// other code falls back to the warning title.
    /// </summary>
    private static string TitleBasedOnErrorCode(IEnumerable<ServiceResponseErrorStatus> codes)
    {
        var baseTitle = Localizator.Instance[LocConsts.Warning];
        if (codes.SafeAny())
        {
            return codes.First() switch
            {
                ServiceResponseErrorStatus.CannotDeleteYourselfFromNetwork => Localizator.Instance[LocConsts.CannotDeleteYourselfFromNetwork],
                ServiceResponseErrorStatus.CannotDeleteYourselfFromWallbox => Localizator.Instance[LocConsts.CannotDeleteYourselfFromNetwork],
                _ => baseTitle
            };
        }

        return baseTitle;
    }

    /// <summary>
    /// The text key is built from the code's numeric value. If the code is 12, the key is
    /// "Api_Error_12". If the localizer returns the key unchanged, it is treated as untranslated
    /// and the try-again text is used.
    /// </summary>
    private static string LocalizeApiError(IEnumerable<ServiceResponseErrorStatus> codes)
    {
        if (!codes.SafeAny())
        {
            return Localizator.Instance[LocConsts.TryAgainLater];
        }

        var firstError = (int)codes.First();
        var text = Localizator.Instance[$"Api_Error_{firstError}"];
        if (text.Equals($"Api_Error_{firstError}"))
        {
            return Localizator.Instance[LocConsts.TryAgainLater];
        }

        return text;
    }

    /// <summary>
    /// Explicit implementation, because the generated IsBusy property takes the plain member name.
    /// </summary>
    bool IPrilalinViewModel.IsBusy()
    {
        return IsBusy;
    }

    /// <summary>
    /// Walks from the page below the top down to index 1, never checking the root. It removes pages
    /// until it meets a WallboxPage or NetworkPage. With stack [Root, Wallbox, A, B, Top], B and A
    /// are removed, the loop stops at Wallbox, and Pop returns from Top to Wallbox, passing
    /// viewModelType as data.
    /// </summary>
    public async Task BackToDashboardPage(Type viewModelType)
    {
        for (var i = (Shell.Current.Navigation.NavigationStack.Count - 2); i > 0; i--)
        {
            var currentPage = Shell.Current.Navigation.NavigationStack[i];
            if (currentPage is WallboxPage || currentPage is NetworkPage)
            {
                break;
            }

            if (currentPage is not null)
            {
                ((BaseViewModel)currentPage.BindingContext).UnsubscribeBaseEvents();
                Shell.Current.Navigation.RemovePage(currentPage);
            }
        }

        await Pop(viewModelType);
    }
    
    /// <summary>
    /// Default of 500 ms, which every alert helper above passes explicitly.
    /// </summary>
    public static async Task AddDelayForSetNotBusyAsync(int value = 500)
    {
        await Task.Delay(value);
    }
}
