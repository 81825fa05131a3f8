/*
 * Popup view model that renames a wallbox. OnNavigatedTo stores the wallbox it receives and
 * pre-fills the editable name, so it must run before Save. Save sends a renamed copy to
 * IWallboxService, then applies the name to the stored wallbox and closes the popup with that
 * wallbox as its result.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox.Details;

public partial class ChangeWallboxNameViewModel : BasePopupViewModel
{
    private readonly IWallboxService _wallboxService;
    private IWallboxDto _wallboxDto = null!;

    #region Properties

    [ObservableProperty]
    private string _wallboxName = null!;
    #endregion

    #region Bindable commands

    /// <summary>
    /// Because concurrent execution is disabled, the command stays unavailable while a save runs,
    /// so repeated taps cannot send a second rename.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Save() 
    {
        await InnerSaveCommand();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task BackAsync() 
    {
        await NavigateBack();
    }
    #endregion
    #region Constructor and OnNavigatedTo
    public ChangeWallboxNameViewModel(IWallboxService wallboxService) : base(null)
    {
        _wallboxService = wallboxService;
    }

    public override Task OnNavigatedTo(object data)
    {
        // The navigation data must be an IWallboxDto; any other type throws here.
        _wallboxDto = (IWallboxDto)data;
        // The entry starts from the current name, so a rename edits it.
        WallboxName = _wallboxDto.WallboxAttribute.WallboxName;
        return base.OnNavigatedTo(data);
    }
    #endregion

    #region Save and Back
    /// <summary>
    /// Method To Rename The Wallbox
    /// </summary>
    /// <returns>Task</returns>
    private async Task InnerSaveCommand()
    {
        try
        {
            IsBusy = true;

            var originalWallboxRequested = _wallboxDto.CreateDeepCopy();
            originalWallboxRequested.WallboxAttribute.WallboxName = WallboxName;
            await _wallboxService.RenameWallboxAsync(originalWallboxRequested);

            // This line is reached only when the rename call returns without throwing. On failure
            // the stored wallbox keeps its old name, and the popup stays open after
            // ManageExceptionAsync.
            _wallboxDto.WallboxAttribute.WallboxName = WallboxName;
            await Popup.CloseAsync(_wallboxDto);
        }
        catch (Exception ex)
        {
            await ManageExceptionAsync(ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    #endregion
}
