/*
 * Polls whether a wallbox is reachable remotely, then lets the user continue into pairing or back
 * to the dashboard. OnNavigatedTo reads the wallbox and a pairing flag from a
 * CheckConnectivityDto, shows the in-progress state and starts a dispatcher timer that the
 * constructor builds once. Each tick runs CheckConnectionElapsed, which switches the view to
 * success or, after repeated misses, to failure through PrepareView, and stops the timer. Retry
 * restarts the cycle with a zeroed counter, and Disappearing stops the timer when the page leaves.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace prilalin.lorremex.Features.Wallbox.Wizard;

public partial class CheckConnectivityViewModel : BaseViewModel
{
    private readonly IEvseService _evseService;
    private NetworkWallboxDto _networkWallbox;

    [ObservableProperty]
    private bool _iconVisible;
    [ObservableProperty]
    private bool _isSuccess;
    [ObservableProperty]
    private bool _isFailure;
    [ObservableProperty]
    private bool _isPolling;
    [ObservableProperty]
    private string _checkConnectivityTitle;
    [ObservableProperty]
    private string _checkConnectivitySubTitle;
    [ObservableProperty]
    private string _checkConnectivityDescription;
    [ObservableProperty]
    private Color _checkConnectivityDescriptionColor;

    /// <summary>
    /// Set from the navigation DTO; it decides whether Next pushes the pair page or saves
    /// attributes and returns to the dashboard.
    /// </summary>
    private bool _isPairing;

    private IDispatcherTimer _checkConnectionTimer;
    /// <summary>
    /// Counts ticks that did not report the wallbox active. The constructor and Retry zero it, but
    /// OnNavigatedTo does not.
    /// </summary>
    private int _checkConnectionTimerCount;

    public CheckConnectivityViewModel(IEvseService evseService, ISendMessages sender, IConnectionService connectionService, ILogger<CheckConnectivityViewModel> logger) : base(sender, connectionService, logger)
    {
        HasBackButton = false;
        _evseService = evseService;
        BuildConnectionTimer();
    }

    public override Task OnNavigatedTo(object parameters)
    {
        // If parameters is not a CheckConnectivityDto, model is null and the next line throws a
        // NullReferenceException despite the null-forgiving operator.
        var model = parameters as CheckConnectivityDto;
        _networkWallbox = model!.NetworkWallbox;
        _isPairing = model.IsPairing;
        PrepareView(false, false, false, Localizator.Instance["ConnectionInProgressTitle"], Localizator.Instance["ConnectionInProgressSubTitle"], string.Empty);
        StartConnectionTimer();
        return base.OnNavigatedTo(parameters);
    }

    [RelayCommand]
    public async Task Next()
    {
        try
        {
            if (_isPairing)
            {
                await PushHelper.PushBlockUnblockPairPage(this, BlockUnblockPairDto.Create(_networkWallbox));
                // Runs after the push so the pair page is already on the stack; removing this page
                // means going back from the pair page skips this step.
                RemoveThisPageFromNavigationStack();
            }
            else
            {
                // If this update throws, the catch handles it and no navigation to the dashboard
                // happens.
                await _evseService.UpdateEvseAttributesAsync(_networkWallbox.Wallbox.SerialNumber, _networkWallbox.Wallbox.WallboxAttribute.ConnectivityTypeForScenario);
                await BackToDashboardPage(typeof(CheckConnectivityViewModel));
                return;
            }
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e);
        }
    }

    private static void RemoveThisPageFromNavigationStack()
    {
        // First throws InvalidOperationException when no CheckConnectivityPage is on the stack;
        // from Next that reaches its catch after the pair page was already pushed.
        var root = Shell.Current.CurrentPage.Navigation.NavigationStack.First(x => x is CheckConnectivityPage);
        Shell.Current.CurrentPage.Navigation.RemovePage(root);
    }

    [RelayCommand]
    public async Task Back()
    {
        await NavigateBack();
    }

    [RelayCommand]
    public async Task Retry()
    {
        PrepareView(false, false, false, Localizator.Instance["ConnectionInProgressTitle"], Localizator.Instance["ConnectionInProgressSubTitle"], string.Empty);
        // Without this reset, the count left at 5 after a failure would exceed the limit again on
        // the first unsuccessful tick.
        _checkConnectionTimerCount = 0;
        StartConnectionTimer();
    }

    private void BuildConnectionTimer()
    {
        _logger.LogDebug("Check connectivity timer build");

        // Created on the application's dispatcher, so ticks and the property changes they make run
        // on the UI thread. The timer does not await the async handler, so CheckConnectionElapsed
        // catches its own exceptions.
        _checkConnectionTimer = Application.Current.Dispatcher.CreateTimer();
        // With the limit in CheckConnectionElapsed, failure is shown after the fifth unsuccessful
        // tick, about 50 seconds after start.
        _checkConnectionTimer.Interval = TimeSpan.FromMilliseconds(10000);
        _checkConnectionTimer.Tick += async (s, e) => await CheckConnectionElapsed();
        _checkConnectionTimerCount = 0;
    }

    private void StartConnectionTimer()
    {
        _logger.LogDebug("Check connectivity timer start");

        _checkConnectionTimer.Start();
        IsPolling = true;
    }

    private void StopConnectionTimer()
    {
        _logger.LogDebug("Check connectivity timer stop");

        _checkConnectionTimer.Stop();
        IsPolling = false;
    }

    private async Task CheckConnectionElapsed()
    {
        try
        {
            try
            {
                var status = await _evseService.CheckIfEvseIsRemotelyActive(_networkWallbox.Wallbox.SerialNumber);
                if (status)
                {
                    StopConnectionTimer();
                    PrepareView(true, false, true, Localizator.Instance["ConnectionSuccessTitle"], Localizator.Instance["ConnectionSuccessSubTitle"], Localizator.Instance["ConnectionSuccessDescription"]);
                    return;
                }
            }
            catch (Exception) { }
            
            _checkConnectionTimerCount++;
            // Example: ticks 1 to 4 leave the count at 1 to 4 and polling continues; tick 5 makes
            // it 5, which exceeds 4, so polling stops and the failure state appears.
            if (_checkConnectionTimerCount > 4)
            {
                StopConnectionTimer();
                PrepareView(true, true, false, Localizator.Instance["ConnectionFailureTitle"], Localizator.Instance["ConnectionFailureSubTitle"], Localizator.Instance["ConnectionFailureDescription"]);
            }

            // Logged on every unsuccessful tick, including the one that stops the timer; a success
            // returns before reaching it.
            _logger.LogDebug("Check connectivity timer elapsed for {CheckConnectionTimerCount} times", _checkConnectionTimerCount);
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e);
        }
    }

    protected override Task Disappearing()
    {
        // Stops polling when the page leaves, so ticks stop calling the service and updating a
        // view that is no longer shown.
        StopConnectionTimer();
        return base.Disappearing();
    }

    /// <summary>
    /// The flag order is icon, failure, success. Every caller sets all three together, so an
    /// earlier success or failure state is cleared.
    /// </summary>
    private void PrepareView(bool iconVisible, bool isFailure, bool isSuccess, string title, string subtitle, string description)
    {
        IconVisible = iconVisible;
        IsFailure = isFailure;
        IsSuccess = isSuccess;
        CheckConnectivityTitle = title;
        CheckConnectivitySubTitle = subtitle;
        CheckConnectivityDescription = description;
    }

    /// <summary>
    /// With AllowConcurrentExecutions false, the generated command cannot start again while a push
    /// is still running, so repeated taps do not open several diagnostics pages.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenDiagnosticsAsync()
    {
        try
        {
            var connectivityType = _networkWallbox.Wallbox.WallboxAttribute.ConnectivityTypeForScenario;
            await PushHelper.PushUrbanDiagnosticPage(this, UrbanDiagnosticsPageDto.Create(_networkWallbox.Wallbox, connectivityType));
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e);
        }
    }
}
