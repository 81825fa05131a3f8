/*
 * View model for an info popup that fills the image, header and body from the navigation data and
 * closes the popup when dismissed.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Home;

public partial class PopupInfoViewModel : BasePopupViewModel
{
    private readonly IAppConfigurationService _appConfigurationService;
    
    [ObservableProperty]
    private string _image;
    
    [ObservableProperty]
    private string _header;
    
    [ObservableProperty]
    private string _body;
    
    public PopupInfoViewModel(
        ISendMessages sender,
        IConnectionService connectionService,
        IAppConfigurationService appConfigurationService)
        : base(default)
    {
        _appConfigurationService = appConfigurationService;
    }
    
    /// <summary>
    /// data must be a PopupInfo: another type fails the cast, and null fails when Image is read.
    /// </summary>
    public override Task OnNavigatedTo(object data)
    {
        var page = (PopupInfo)data;
        Image = page.Image;
        Header = page.Header;
        Body = page.Body;
        
        return base.OnNavigatedTo(data);
    }
    
    /// <summary>
    /// With concurrent runs disallowed, the generated DismissCommand cannot run again while a close
    /// is still pending.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Dismiss()
    {
        await NavigateBack();
    }

    /// <summary>
    /// Popup is set in PopupInfoPage's constructor, so it must exist before this runs.
    /// </summary>
    public override async Task NavigateBack()
    {
        await Popup.CloseAsync();;
    }
}
