/*
 * Holds what a wallbox details page shows and its rename action. OnNavigatedTo must run first: it
 * unpacks the navigation payload into the wallbox, admin flag, Chargy flag and warranty text, and
 * any failure goes to ManageExceptionAsync. Renaming stops when offline, else opens the rename
 * popup and refreshes the bound wallbox on success.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.Features.Wallbox.Configuration;

public partial class WallboxConfigurationDetailsPageViewModel:BaseViewModel
{
    #region Observable Properties

    [ObservableProperty]
    private IWallboxDto _wallboxDto;
    
    [ObservableProperty]
    private bool _isAdmin;

    [ObservableProperty] 
    private bool _isWallboxAChargy;
    
    [ObservableProperty]
    private string _warrantyLabel;
    
    #endregion
    
    #region Constructor
    
    public WallboxConfigurationDetailsPageViewModel(ISendMessages sender,IConnectionService connectionService) : base(sender,connectionService,(ILogger)null)
    {
    }
    
    #endregion
    
    #region Commands
    
    /// <summary>
    /// Blocks a second rename from starting while the first is still running.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task ChangeName()
    {
        await InnerChangeNameAsync();
    }
    #endregion
    
    #region Public Methods
    
    public async override Task OnNavigatedTo(object data = null)
    {
        try
        {
            // A payload of another type throws here, and a null payload throws on the next line;
            // both reach the catch.
            var d = (WallboxConfigurationDetailsDto)data;
            WallboxDto = d.WallboxDto;
            IsAdmin = d.CurrentUserIsAdmin;
            IsWallboxAChargy = WallboxDto.IsChargy();
            SetWarrantyLabel();
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
    }
    #endregion
    
    #region Private Methods
    
    private async Task InnerChangeNameAsync()
    {
        if (IsOffline)
        {
            await DisplayAlert(Localizator.Instance["Warning"],Localizator.Instance["InternetRequired"],Localizator.Instance["Ok"]);
            return; 
        }    
        
        // The popup's result says whether the rename succeeded; on false nothing is refreshed or
        // announced.
        var changeNameSuccess = await PushHelper.ShowChangeWallboxNamePopup(this, WallboxDto);
        if (changeNameSuccess)
        {
            // The popup renamed this same wallbox object, whose attributes raise no change
            // notification, so the bound name is read again.
            OnPropertyChanged(nameof(WallboxDto));
            await DisplayAlert(Localizator.Instance["Info"],Localizator.Instance["WallboxNameUpdated"],Localizator.Instance["Ok"]);
        }
    }

    private void SetWarrantyLabel()
    {
        // A missing expiry shows the "NA" text; otherwise "d" gives the short date pattern of the
        // app's culture.
        WarrantyLabel = WallboxDto.WallboxAttribute.WarrantyExpiration is null? Localizator.Instance["NA"] :  WallboxDto.WallboxAttribute.WarrantyExpiration.Value.ToString("d",common.PrilalinSettings.CurrentCulture);
    }
    #endregion
}
