/*
 * Shows the description of one wallbox network layout. On navigation it reads the layout type from
 * the page data and sets an image file name, a localized title and four flags. For each of the
 * four listed layouts exactly one flag is true. A layout type not listed matches no case and
 * leaves every property as the previous visit set it.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.Dto;

namespace prilalin.lorremex.Features.Wallbox.Wizard;

public partial class LayoutInformationViewModel : BaseViewModel
{
    /// <summary>
    /// [ObservableProperty] generates the public Title, ImageSource and flag properties, which
    /// raise change notifications when set from OnNavigatedTo.
    /// </summary>
    [ObservableProperty]
    private string _title;

    [ObservableProperty] 
    private string _imageSource;
    
    [ObservableProperty] 
    private bool _isSteadyPower;
    
    [ObservableProperty] 
    private bool _isMasterSlave;
    
    [ObservableProperty] 
    private bool _isPowerManagementEnabled;
    
    [ObservableProperty] 
    private bool _isExternalMaster;
    
    public LayoutInformationViewModel(ISendMessages sender, IConnectionService connectionService) : base(sender, connectionService, null)
    {
    }

    public override async Task OnNavigatedTo(object data)
    {
        // A page parameter of another type makes this cast throw before any property is set.
        LayoutInformationPageDto pageModel = (LayoutInformationPageDto)data;

        // Every case sets all four flags, not only the true one, so a flag left from an earlier
        // visit cannot stay true next to the new one.
        switch (pageModel.LayoutType)
        {
            case NetworkType.DynamicPower:
                ImageSource = "layout_dynamic_power.png";
                Title = Localizator.Instance["OneWallboxNetwork"];
                IsSteadyPower = false;
                IsPowerManagementEnabled = true;
                IsMasterSlave = false;
                IsExternalMaster = false;
                break;
            
            case NetworkType.SteadyPower:
                ImageSource = "layout_steady_power.png";
                Title = Localizator.Instance["OneOrMoreWallboxNetwork"];
                IsSteadyPower = true;
                IsPowerManagementEnabled = false;
                IsMasterSlave = false;
                IsExternalMaster = false;
                break;
            
            case NetworkType.MasterSlave:
                ImageSource = "layout_master_slave.png";
                Title = Localizator.Instance["MasterSlaveNetworkLabel"];                               
                IsSteadyPower = false;
                IsPowerManagementEnabled = false;
                IsMasterSlave = true;
                IsExternalMaster = false;
                break;
            
            case NetworkType.ExternalMaster:
                ImageSource = "layout_external_master.png";
                Title = Localizator.Instance["ExternalMasterNetworkLabel"];
                IsSteadyPower = false;
                IsPowerManagementEnabled = false;
                IsMasterSlave = false;
                IsExternalMaster = true;
                break;
        }
    }
}
