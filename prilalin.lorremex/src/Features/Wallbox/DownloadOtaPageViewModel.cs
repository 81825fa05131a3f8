/*
 * View model for a page that lists available device OTA updates and lets the user download one on
 * demand. Navigation fills the list from a DownloadOtaPageDto parameter, and refresh replaces it
 * with a fresh result from the OTA service. A download first checks connectivity, then runs the
 * download service while IsBusy is set and marks the item as downloaded on success. Refresh and
 * download failures both go to the base class's ManageExceptionAsync.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.Dto;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;
namespace prilalin.lorremex.Features.Wallbox;

public partial class DownloadOtaPageViewModel : BaseViewModel
{
    private readonly IOTAService _otaService;
    private readonly IDownloadService _downloadService;

    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private ObservableCollection<DevicesUpdatesDto> _devicesUpdateable;
    
    public DownloadOtaPageViewModel(IOTAService otaService,
        IDownloadService downloadService,
        ISendMessages sender, 
        IConnectionService connectionService) : base(sender, connectionService, null)
    {
        _otaService = otaService;
        _downloadService = downloadService;
    }
    
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Back()
    {
        await NavigateBack();
    }
    
    /// <summary>
    /// With concurrent executions disabled, the command cannot execute while a download is in
    /// progress, so a second tap does not start a parallel download.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Download(DevicesUpdatesDto dto)
    {
        if (IsOffline)
        {
            await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["InternetRequired"], Localizator.Instance["Ok"]);
            return;
        }
        await InnerDownload(dto);
    }
    
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task RefreshDevicesUpdateable()
    {
        await InnerRefreshDevicesUpdates();
    }
    
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task ShowUpdateDetails(DevicesUpdatesDto dto)
    {
        await PushHelper.ShowDevicesUpdateDetailsPopup(this, dto);
    }
    public override Task OnNavigatedTo(object parameters)
    {
        // A parameter of another type throws InvalidCastException here, and a null parameter fails
        // on the next line.
        var dto = (DownloadOtaPageDto)parameters;
        DevicesUpdateable = new ObservableCollection<DevicesUpdatesDto>(dto.DevicesUpdatesDtos);
        return base.OnNavigatedTo(parameters);
    }

    private async Task InnerRefreshDevicesUpdates()
    {
        try
        {
            var devicesUpdatesDtos = await _otaService.GetDevicesUpdates(null);
            // Assigning a new collection, not editing the old one, raises a single change
            // notification for the whole list.
            DevicesUpdateable = new ObservableCollection<DevicesUpdatesDto>(devicesUpdatesDtos);
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
        finally
        {
            // Clears the pull-to-refresh indicator whether or not GetDevicesUpdates succeeds.
            IsRefreshing = false;
        }
    }

    private async Task InnerDownload(DevicesUpdatesDto dto)
    {
        try
        {
            IsBusy = true;
            await _downloadService.DownloadOtaOnDemand(dto);
            // This is set only when DownloadOtaOnDemand returns without throwing, so a failed
            // download leaves the flag unchanged.
            dto.IsAlreadyDownloaded = true;
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
        finally
        {
            // Runs whether or not the download succeeds, so the busy state is always cleared.
            IsBusy = false;
        }
    }
}
