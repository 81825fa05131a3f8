/*
 * Drives the photovoltaic step of a network wizard. It takes a network, an optional update record
 * and the network's wallboxes from the navigation parameter. The presence of the update record
 * switches between create and edit. In create mode the photovoltaic flags are reset, the network
 * is inserted and navigation returns to the root. In edit mode the loaded flags are kept as a
 * baseline, and changes are marked on the update record. The network is then either finalized
 * directly (maintenance, wallboxes, network save) or passed on to a layout-choice page with
 * locking options. Both paths first copy the two observable flags into NetworkDto.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.OfflineEditDtos;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Dto.OfflineEdit;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.Features.Network.Wizard;

public partial class NetworkCreatePhotovoltaicViewModel : BaseViewModel
{
    #region PRIVATE FIELDS
    private readonly INetworkService _networkService;
    private readonly IWallboxService _wallboxService;
    private readonly IMaintenanceService _maintenanceService;
     #endregion

    #region PRIVATE PROPERTIES
    /// <summary>
    /// Compares the current toggle with the value captured in SetPreconfiguredValues, so it is
    /// meaningful only in edit mode.
    /// </summary>
    bool PhotovoltaicHasBeenUpdated
    {
        get
        {
            return Photovoltaic != OldPhotovoltaic;
        }

    }
    /// <summary>
    /// Same comparison for the three-phase toggle, against the baseline captured when the page
    /// loaded.
    /// </summary>
    bool PhotovoltaicPhaseHasBeenUpdated
    {
        get
        {
            return PhotovoltaicThreePhase != OldPhotovoltaicThreePhase;
        }

    }
    #endregion

    #region PUBLIC PROPERTIES
    /// <summary>
    /// Button label. In create mode it is always "Create". In edit mode it is "Save" when this step
    /// finalizes the network, otherwise "Next".
    /// </summary>
    public string NextStepDescription
    {
        get
        {
            if (IsEditMode)
            {
                return EndOfWizard ? Localizator.Instance["WizardButtonSave"] : Localizator.Instance["NextBtn"];
            }
            else
            {
                return Localizator.Instance["Create"];
            }
        }
    }
    #endregion

    #region OBSERVABLE PROPERTIES

    [ObservableProperty]
    private IList<IWallboxDto> _wallboxes;

    [ObservableProperty]
    private NetworkUpdateDto _networkUpdateDto;

    [ObservableProperty]
    private NetworkDto _networkDto;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NextStepDescription))]
    private bool _isEditMode;

    [ObservableProperty]
    private bool _photovoltaic;

    [ObservableProperty]
    private bool _oldPhotovoltaic;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PhotovoltaicPhaseHasBeenUpdated))]
    private bool _photovoltaicThreePhase;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PhotovoltaicPhaseHasBeenUpdated))]
    private bool _oldPhotovoltaicThreePhase;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NextStepDescription))]
    private bool _endOfWizard;

    /// <summary>
    /// Checked each time the page reappears; when true, the page returns straight to the root.
    /// </summary>
    [ObservableProperty]
    private bool _needPopToRoot;
    #endregion

    #region CTOR
    public NetworkCreatePhotovoltaicViewModel(ILogger<NetworkCreatePhotovoltaicViewModel> logger,
                                              ISendMessages sender,
                                              IConnectionService connectionService,
                                              INetworkService networkService,
                                              IUserService userService,
                                              IWallboxService wallboxService,
                                              IMaintenanceService maintenanceService)
                                              : base(sender, connectionService, logger)
    {
        _networkService = networkService;
        _wallboxService = wallboxService;
        _maintenanceService = maintenanceService;
    }
     #endregion
     
    #region INIT
    public override async Task OnNavigatedTo(object parameters)
    {

        try
        {

            // The cast throws for any other parameter type, and only ConnectivityException is
            // caught here, so other errors propagate.
            var networkCreatePhotovoltaicDto = (NetworkCreatePhotovoltaicDto)parameters;

            NetworkDto = networkCreatePhotovoltaicDto.Network;
            NetworkUpdateDto = networkCreatePhotovoltaicDto.NetworkUpdate;
            Wallboxes = networkCreatePhotovoltaicDto.Wallboxes;

            // Edit mode depends only on whether an update record was supplied.
            IsEditMode = NetworkUpdateDto != null;

            if (IsEditMode)
            {
                // Cleared again by the finally block once the values are set.
                IsBusy = true;
                SetPreconfiguredValues();
            }
            else
            {
                SetDefaultValues();
            }


        }
        catch (ConnectivityException e)
        {
            await ManageExceptionAsync(e);
            await Pop();
        }
        finally
        {
            IsBusy = false;
        }
    }

    #endregion

    #region COMMANDS

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task BackAsync()
    {
        await Pop();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task NextAsync()
    {
        await InnerNext();
    }

    #endregion

    #region FUNCTIONS
    async Task InnerNext()
    {
        try
        {
            // Writes the toggles into NetworkDto before either branch, so the insert, the save and
            // the layout page all see the current choice.
            SetNetworkParameters();


            #region NEW
            if (IsEditMode == false)
            {
                IsBusy = true;
                await _networkService.InsertNetworkAsync(NetworkDto);
                await PopToRoot();
                return;
            }

            #endregion

            #region EDIT

            // Starts from the update record passed in and marks only the flags that differ from
            // their loaded values.
            var networkUpdate = SetNetworkUpdateParameters();

            // Same test that sets EndOfWizard at load, so the "Save" label matches this branch.
            // For example, SteadyPower with 2 wallboxes finalizes here, while SteadyPower with 1
            // wallbox goes to the layout page.
            if (IsSteadyPowerWithMultipleWallboxes() || NetworkDto.NetworkAttributeDto.NetworkType == NetworkType.NotFound)
            {
                IsBusy = true;
                await FinalizeNetwork();
            }
            else
            {
                // Pushes the network's supply, Arera, photovoltaic and grid-phase values into
                // every wallbox before they are handed to the layout page.
                SetParametersFromNetwork(Wallboxes, NetworkDto);
                ChooseBlockingType(out bool forceLockingLayoutChoice, out NetworkType[] networkTypesToLockChoice);
                await PushHelper.PushChooseNetworkLayout(this,
                    ChooseNetworkLayoutDto.CreateForEdit(NetworkDto, Wallboxes, networkUpdate,
                        optionDto: new ChooseNetworkLayoutOptionsDto
                        {
                            ForceLockingLayoutChoice = forceLockingLayoutChoice,
                            NetworkTypesToLockChoice = networkTypesToLockChoice
                        }));
            }


            #endregion


        }
        catch (Exception e)
        {
            // Errors from the insert, the finalize or the navigation are reported here, and the
            // finally block clears IsBusy.
            await ManageExceptionAsync(e);
        }
        finally
        {
            IsBusy = false;
        }
    }

    protected override async Task Appearing()
    {
        await base.Appearing();

        if (NeedPopToRoot)
        {
            // Navigation is marshalled to the main thread.
            await MainThread.InvokeOnMainThreadAsync(async () => { await PopToRoot(); });
        }
    }

    async Task FinalizeNetwork()
    {
        // Local maintenance is finalized first. When offline, the maintenance blocking page is
        // shown instead of saving.
        await _maintenanceService.FinalizeLocalMaintenanceAsync(NetworkDto);

        if (IsOffline)
        {
            await PushHelper.PushBlockingPage(this, BlockingPageDto.CreateForMaintenanceMode());
        }
        else
        {
            try
            {
                // Wallboxes are saved before the network. Any failure in either is logged and
                // leads to the blocking page, so the maintenance record is deleted only after the
                // network update succeeds.
                await UpdateWallboxes(Wallboxes);
                await SaveNetworkAndGoToRoot();
            }
            catch (Exception e)
            {
                _logger.LogError("{@Exception}", e);
                await PushHelper.PushBlockingPage(this, BlockingPageDto.CreateForMaintenanceMode());
            }
        }
    }

    void ChooseBlockingType(out bool forceBlocking, out NetworkType[] networkTypesToBlockChoice)
    {
        // Defaults mean no forced lock and no locked types.
        forceBlocking = false;
        networkTypesToBlockChoice = Array.Empty<NetworkType>();

        // An unknown network type locks nothing.
        if (NetworkDto.NetworkAttributeDto.NetworkType == NetworkType.NotFound)
        {
            return;
        }

        // For scheduled or dynamic networks the existing layout choice is forced.
        if (NetworkDto.NetworkAttributeDto.NetworkType
            is NetworkType.Scheduled
            or NetworkType.Dynamic)
        {
            forceBlocking = true;
            return;
        }

        // With no wallboxes, no type is locked.
        if (!Wallboxes.SafeAny())
        {
            return;
        }

        // With wallboxes on any other type, the scheduled and dynamic layouts are locked out.
        networkTypesToBlockChoice =
        [
            NetworkType.Scheduled,
            NetworkType.Dynamic
        ];
        


    }
    #endregion

    #region PRIVATE METHODS
    /// <summary>
    /// Each helper's return value replaces the record. If both toggles changed, both updates are
    /// applied in turn.
    /// </summary>
    NetworkUpdateDto SetNetworkUpdateParameters()
    {
        var networkUpdate = NetworkUpdateDto;
        if (PhotovoltaicHasBeenUpdated)
        {
            networkUpdate = networkUpdate.UpdatePhotovoltaic();
        }
        
        if (PhotovoltaicPhaseHasBeenUpdated)
        {
            networkUpdate = networkUpdate.UpdatePhotovoltaicPhase();
        }
        return networkUpdate;
    }
    /// <summary>
    /// Loads the flags from the network and stores copies as the baseline for the "has been
    /// updated" checks. EndOfWizard uses the same condition as InnerNext.
    /// </summary>
    void SetPreconfiguredValues()
    {

        Photovoltaic = NetworkDto.NetworkAttributeDto.IsPhotovoltaic;
        OldPhotovoltaic = Photovoltaic;
        PhotovoltaicThreePhase = NetworkDto.NetworkAttributeDto.IsPhotovoltaicThreePhase;
        OldPhotovoltaicThreePhase = PhotovoltaicThreePhase;
        EndOfWizard = IsSteadyPowerWithMultipleWallboxes() ||
                      NetworkDto.NetworkAttributeDto.NetworkType == NetworkType.NotFound;
    }

    /// <summary>
    /// Create mode starts with both flags off, mirrors them into the network, and marks this as the
    /// last step.
    /// </summary>
    void SetDefaultValues()
    {
        Photovoltaic = false;
        PhotovoltaicThreePhase = false;
        NetworkDto.NetworkAttributeDto.IsPhotovoltaic = Photovoltaic;
        NetworkDto.NetworkAttributeDto.IsPhotovoltaicThreePhase = PhotovoltaicThreePhase;
        EndOfWizard = true;
    }

    void SetNetworkParameters()
    {
        NetworkDto.NetworkAttributeDto.IsPhotovoltaic = Photovoltaic;
        NetworkDto.NetworkAttributeDto.IsPhotovoltaicThreePhase = PhotovoltaicThreePhase;
    }

    async  Task UpdateWallboxes(IList<IWallboxDto> wallboxes)
    {
        // Nothing to save when SafeAny reports no wallboxes.
        if (!wallboxes.SafeAny())
        {
            return;
        }

        foreach (var wallboxDto in wallboxes)
        {
            // Wallboxes are refreshed and saved one at a time. A failure stops the loop, leaving
            // the earlier wallboxes already saved.
            SetParametersFromNetwork(wallboxDto, NetworkDto);

            await _wallboxService.UpdateWallboxAsync(wallboxDto);
        }
    }

    async Task  SaveNetworkAndGoToRoot()
    {
        // The network is saved before its maintenance record is removed by Uid.
        await _networkService.UpdateNetworkAsync(NetworkDto, null);
        await _maintenanceService.DeleteMaintenanceAsync(NetworkDto.Uid);
        await MainThread.InvokeOnMainThreadAsync(async () => { await PopToRoot(); });
    }

    /// <summary>
    /// SafeAny is checked before Count. More than one wallbox is required, so a single-wallbox
    /// SteadyPower network returns false.
    /// </summary>
    bool IsSteadyPowerWithMultipleWallboxes()
    {
        return Wallboxes.SafeAny() && Wallboxes.Count > 1 && NetworkDto.NetworkAttributeDto.NetworkType == NetworkType.SteadyPower;
    }

    /// <summary>
    /// Copies the four network-level attributes onto one wallbox, in the same way as the list
    /// overload below.
    /// </summary>
    void SetParametersFromNetwork(IWallboxDto wallbox, NetworkDto networkDto)
    {
        wallbox.WallboxAttribute.SupplyGridMaxPower = networkDto.NetworkAttributeDto.SupplyMaxPower;
        wallbox.WallboxAttribute.Arera = networkDto.NetworkAttributeDto.Arera;
        wallbox.WallboxAttribute.Photovoltaic = networkDto.NetworkAttributeDto.IsPhotovoltaic;
        wallbox.WallboxAttribute.SupplyGrid3F = networkDto.NetworkAttributeDto.GridIsThreePhase;
    }

    /// <summary>
    /// Applies the same four attributes to every wallbox in the list. When SafeAny reports no
    /// items, nothing is changed.
    /// </summary>
    void SetParametersFromNetwork(IList<IWallboxDto> wallboxes, NetworkDto networkDto)
    {
        if (!wallboxes.SafeAny())
        {
            return;
        }

        foreach (var wallboxDto in wallboxes)
        {
            wallboxDto.WallboxAttribute.SupplyGridMaxPower = networkDto.NetworkAttributeDto.SupplyMaxPower;
            wallboxDto.WallboxAttribute.Arera = networkDto.NetworkAttributeDto.Arera;
            wallboxDto.WallboxAttribute.Photovoltaic = networkDto.NetworkAttributeDto.IsPhotovoltaic;
            wallboxDto.WallboxAttribute.SupplyGrid3F = networkDto.NetworkAttributeDto.GridIsThreePhase;
        }
    }

    #endregion


}
