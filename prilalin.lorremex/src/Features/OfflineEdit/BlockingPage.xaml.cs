/*
 * Keeps the app on a screen with no way back until pending offline work reaches the server, then
 * clears the navigation stack. On navigation the view model reads a BlockingPageDto. If the app is
 * online it starts the work at once; otherwise it waits for the download service's completion
 * event. It runs either the maintenance upload or the network or wallbox update, and both paths
 * unsubscribe from the event and return to root even on failure.
 */
using prilalin.lorremex.Components;
using prilalin.lorremex.services.CustomEventArgs;
using prilalin.lorremex.Dto.OfflineEdit;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;
using prilalin.lorremex.Localizations;

namespace prilalin.lorremex.Features.OfflineEdit;

public partial class BlockingPage : BasePage
{

    public BlockingPage(BlockingPageViewModel vm)
    {
        BindingContext = vm;
        InitializeComponent();
    }

    /// <summary>
    /// Consuming the press keeps the user here, so the page is left only through BackToRoot.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        return true; //disable backButton
    }

}

public class BlockingPageViewModel : BaseViewModel
{
    private readonly IDownloadService _downloadService;
    private readonly IOfflineEditService _offlineEditService;
    private readonly IMaintenanceUploadService _maintenanceUploadService;
  
    /// <summary>
    /// Set in OnNavigatedTo and read by the event handler to choose between the maintenance upload
    /// and the offline-data update.
    /// </summary>
    private BlockingPageDto _blockingPageDto;


    public BlockingPageViewModel(ISendMessages sender, IConnectionService connectionService, IOfflineEditService offlineEditService, IDownloadService downloadService,
        IMaintenanceUploadService maintenanceUploadService) 
        : base(sender, connectionService, null)
    { 
        _offlineEditService = offlineEditService;
        _maintenanceUploadService = maintenanceUploadService;
        _downloadService = downloadService;
        // Removed in the finally blocks of both update methods, so downloads after an update has
        // finished no longer start another one.
        _downloadService.DownloadCompleted += OnDownloadCompleted;
    }

    private async void OnDownloadCompleted(object sender, DownloadTriggerEventArgs e)
    {
        // Other trigger kinds are ignored.
        if (e.DownloadTrigger == DownloadTrigger.Download) //Timer after load, normal operation...no execution not necessary
        {
            //Caso: se stà scaricando e il dispositivo si disconnette. In questo caso scatta l'evento di download
            // senza che però sia stato scaricato nulla.
          
            if (ConnectionService.IsDisconnected())
                return;

            if(_blockingPageDto.IsMaintenance)
                await UpdateMaintenance();
            else
                await UpdatePendingOfflineData();
        }
          
    }

    public override async Task OnNavigatedTo(object data)
    {
        // The cast throws InvalidCastException for any other type, so callers must pass a
        // BlockingPageDto.
        var blockingPageDto = (BlockingPageDto) data;
        _blockingPageDto = blockingPageDto;
            
        // When offline, the page stays blocked and waits for the download that follows the
        // return of the Internet.
        if (IsOffline)
            return;

        if (_blockingPageDto.IsMaintenance)
            await UpdateMaintenance();
        else
            await UpdatePendingOfflineData();
    }

    private async Task UpdatePendingOfflineData()
    {
        try
        {
            SetBusy();
            // The two checks are independent, so a mode other than Network or Wallbox updates
            // nothing but still reaches the finally block and leaves the page.
            if (_blockingPageDto.OfflineOperatingMode == OfflineOperatingMode.Network)
            {
                await _offlineEditService.UpdateTbFromLocalNetworks();
            }
            if (_blockingPageDto.OfflineOperatingMode == OfflineOperatingMode.Wallbox)
            {
                await _offlineEditService.UpdateTbFromLocalWallboxes();
            }
            
        }
        catch (Exception ex)
        {
            // Errors are reported but not rethrown, so the finally block still runs.
            await ManageExceptionAsync(ex);
        }
        finally
        {
            SetNotBusy();
            // Unsubscribing before navigating away stops a later download from re-running the
            // update.
            _downloadService.DownloadCompleted -= OnDownloadCompleted;
            await BackToRoot();
        }
    }

    private async Task UpdateMaintenance()
    {
        try
        {
            SetBusy();
            // The finalized maintenance kept on the phone is sent and its server lock released;
            // until then the app stays blocked.
            await _maintenanceUploadService.UploadAsync();
        }
        catch (Exception ex)
        {
            await ManageExceptionAsync(ex);
        }
        finally
        {
            SetNotBusy();
            _downloadService.DownloadCompleted -= OnDownloadCompleted;
            await BackToRoot();
        }
    }

    private async Task BackToRoot()
    {
        // The count is taken once. Each queued callback removes whatever page is on top when it
        // runs, so count removals take off as many pages as the stack held here.
        var count = Application.Current.MainPage.Navigation.NavigationStack.Count;

        for (int i = 0; i < count; i++)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var currPage = Application.Current.MainPage.Navigation.NavigationStack[
                    Application.Current.MainPage.Navigation.NavigationStack.Count - 1];
                if (currPage != null)
                {
                    Application.Current.MainPage.Navigation.RemovePage(currPage);
                }
            });
        }

        // The final Pop runs on the main thread, and this method awaits it.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            await Pop();
        }); //return to root
    }
}
