/*
 * Hooks a network page's content views to two shared infrastructure timers and to view-model
 * property changes while the page is on screen. Each timer tick finds a content view in the visual
 * tree and tells it to refresh. Property changes reset the wallboxes view and reload cellular
 * signal levels. Handlers are attached in OnAppearing and detached in OnDisappearing.
 */
using prilalin.lorremex.Components;
using prilalin.lorremex.prilalin;
using prilalin.lorremex.Features.Network.ContentViews;

namespace prilalin.lorremex.Features.Network;

public partial class NetworkPage : BasePage
{
    private readonly Action _updateNetworkInfoTimerTick;
    private readonly Action _updateQrInfoTimerTick;
    private readonly Action<string> _viewModelOnPropertyChanged;

    public NetworkPage(NetworkViewModel viewModel)
    {
        _updateNetworkInfoTimerTick = OnUpdateNetworkInfoTimerTick;
        _updateQrInfoTimerTick = OnUpdateQrInfoTimerTick;
        _viewModelOnPropertyChanged = OnViewModelPropertyChanged;
        // The view model becomes both ViewModel and BindingContext before the XAML tree is built.
        BindingContext = ViewModel = viewModel;
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Handlers are attached before ViewModel.OnAppearing runs, and OnDisappearing detaches
        // them, so they only fire while the page is shown.
        ViewModel.PropertyChanged += OnViewModelPropertyChanged;
        Infrastructure.UpdateNetworkInfoTimer.Tick += _updateNetworkInfoTimerTick;
        Infrastructure.UpdateQrInfoTimer.Tick += _updateQrInfoTimerTick;
        ViewModel.OnAppearing();
    }

    protected override void OnDisappearing()
    {
        ViewModel.OnDisappearing();
        Infrastructure.UpdateNetworkInfoTimer.Tick -= _updateNetworkInfoTimerTick;
        Infrastructure.UpdateQrInfoTimer.Tick -= _updateQrInfoTimerTick;
        ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
        base.OnDisappearing();
    }

    private void OnUpdateNetworkInfoTimerTick()
    {
        // The Wallboxes view may be absent from the visual tree, and then the tick does nothing.
        var wallboxes = ContentHelper.FindVisualChild<Wallboxes>(this);
        wallboxes?.OnTimerTick();
    }

    private void OnUpdateQrInfoTimerTick()
    {
        if(ViewModel.IsQrSelected)
        {
            var qrWifi = ContentHelper.FindVisualChild<Network.ContentViews.Wifi>(this);
            qrWifi?.UpdateQrCode();
        }

        // This check does not depend on the one above, so when both flags are set, both QR codes
        // refresh.
        if(ViewModel.IsQrPayingSelected)
        {
            var qrPayments = ContentHelper.FindVisualChild<QrPayments>(this);
            qrPayments?.UpdateQrCode();
        }
    }

    private void OnViewModelPropertyChanged(object? sender, EventArgs e)
    {
        OnViewModelPropertyChanged(sender as string);
    }

    private void OnViewModelPropertyChanged(string? property)
    {
        // The property name is not read, so any change does this work when wallboxes is selected.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            if(ViewModel.IsWallboxesSelected)
            {
                var wallboxes = ContentHelper.FindVisualChild<Wallboxes>(this);
                if(wallboxes is not null)
                {
                    await wallboxes.ResetClientsInfoTimerAsync();
                }

                // Runs only after the wallboxes timer reset has finished.
                await ViewModel.GetCellularsSignalLevelsAsync();
            }
        });
    }
}
