/*
 * Base view model for popups that exposes observable status flags, turns exceptions into localized
 * alerts on the current Shell page, and wraps BLE connection attempts in a cancellation source
 * with a timeout. A derived popup builds a request with CreateConnectionRequest, passes it to
 * ConnectToDevice, and may call AbortConnection while IsInConnectionProcess is true. The token
 * source lives only for the duration of that call. The lifecycle hooks do nothing unless
 * overridden, and NavigateBack needs Popup to be set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.Components;
using prilalin.lorremex.PrilalinServices;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.repositories;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace prilalin.lorremex;

public partial class BasePopupViewModel : ObservableObject, IPrilalinViewModel, IPopupNavigableTo
{
    protected readonly ILogger _logger;

    public BasePopup Popup { get; set; }

    /// <summary>
    /// Created and disposed by ConnectToDevice and cancelled by AbortConnection; it is null before
    /// the first connection attempt.
    /// </summary>
    private CancellationTokenSource ConnectionCancellationTokenSource { get; set; }

    #region Properties

    [ObservableProperty]
    private bool isBusy;

    [ObservableProperty]
    private bool isOffline;

    [ObservableProperty]
    private bool isSyncing;

    [ObservableProperty]
    private bool isDownloading;

    [ObservableProperty]
    private bool isConnectingWithBle;

    [ObservableProperty]
    private bool isInConnectionProcess;

    #endregion Properties

    public BasePopupViewModel(ILogger logger = null)
    {
        // Without an injected logger, one is resolved from the app's service container, typed for
        // this base class rather than the derived one.
        _logger = logger ?? IPlatformApplication.Current.Services.GetService<ILogger<BasePopupViewModel>>();
    }

    #region Methods

    public async Task ManageExceptionAsync(Exception e)
    {

        _logger.LogError(e, "An error has occured");

        // The checks run in order and the first match wins; any other exception type gets the
        // generic try-again message.
        if (e is ValidationException ve)
        {
            await DisplayAlert(Localizator.Instance["Warning"], ve.Message, Localizator.Instance["Ok"]);
        }
        else if (e is ConnectivityException)
        {
            await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["InternetRequired"], Localizator.Instance["Ok"]);
        }
        else if (e is AuthenticatonException ae)
        {
            // The localized AuthError text is a format string whose placeholder receives the
            // exception message.
            await DisplayAlert(Localizator.Instance["Warning"], string.Format(Localizator.Instance["AuthError"], ae.Message), Localizator.Instance["Ok"]);
        }
        else
        {

            await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["TryAgainLater"], Localizator.Instance["Ok"]);
        }
    }

    public virtual Task Opened()
    {
        return Task.CompletedTask;
    }

    public virtual Task OnNavigatedTo(object parameters)
    {
        return Task.CompletedTask;
    }

    public virtual Task Closed()
    {
        return Task.CompletedTask;
    }

    protected static async Task<ConnectBleRequest> CreateConnectionRequest(IWallboxRepository wallboxRepository, string serialNumber, bool fwCheck = false)
    {
        var wallbox = await wallboxRepository.GetFromSerialNumberAsync(serialNumber);

        // A stored BLE device id lets the request target that device directly; with no matching
        // wallbox or a blank id, the request falls back to a serial-number lookup.
        if (wallbox is not null &&
            !string.IsNullOrWhiteSpace(wallbox.BleDeviceId))
        {
            // The Guid constructor throws FormatException if the stored id is not a valid GUID
            // string.
            return ConnectBleRequest.FromBleDeviceId(new Guid(wallbox.BleDeviceId), serialNumber, fwCheck);
        }
        else
        {
            return ConnectBleRequest.FromSerialNumber(serialNumber, fwCheck);
        }
    }

    protected async Task<BleServiceResult<string>> ConnectToDevice(IBleServiceWrapper bleServiceWrapper, ConnectBleRequest bleRequest)
    {
        IsInConnectionProcess = true;

        try
        {
            // Known devices get the known-device timeout and others get the long timeout; the
            // source cancels itself once that time elapses.
            ConnectionCancellationTokenSource = bleRequest.IsKnownDevice ?
            new(BleServiceWrapperConsts.KnownDeviceConnectionCancellationTokenTimeout) :
            new(BleServiceWrapperConsts.LongCancellationTokenTimeout);

            return await bleServiceWrapper
                .ConnectAsync(bleRequest, ConnectionCancellationTokenSource.Token);
        }
        finally
        {
            // The field keeps the disposed source afterwards, but AbortConnection only touches it
            // while IsInConnectionProcess is true, and that flag is cleared on the next line.
            ConnectionCancellationTokenSource.Dispose();
            IsInConnectionProcess = false;
        }
    }

    protected void AbortConnection()
    {
        if (!IsInConnectionProcess)
            return;

        // Any exception from Cancel is swallowed, so aborting never throws to the caller.
        try
        {
            if (ConnectionCancellationTokenSource is null || ConnectionCancellationTokenSource.IsCancellationRequested)
                return;

            ConnectionCancellationTokenSource.Cancel();
        }
        catch (Exception)
        {
        }
    }

    internal static async Task DisplayAlert(string title, string message, string ok)
    {
        // Alerts are shown on the current Shell page, not on the popup itself.
        var currentPage = Shell.Current as Page;

        await currentPage.DisplayAlert(title, message, ok);
    }

    internal static async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
    {
        var currentPage = Shell.Current as Page;

        // Returns true when the accept button is chosen.
        return await currentPage.DisplayAlert(title, message, accept, cancel);
    }

    #endregion Methods

    public virtual async Task NavigateBack()
    {
        IsBusy = false;
        // IsBusy is cleared before a 500 ms wait, and then the popup is closed.
        await Task.Delay(500);
        await Popup.CloseAsync();
    }

    /// <summary>
    /// Implemented explicitly because the generated IsBusy property has the same name as this
    /// interface method.
    /// </summary>
    bool IPrilalinViewModel.IsBusy()
    {
        return IsBusy;
    }
}
