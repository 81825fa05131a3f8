using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Network.User;

public partial class ChangeRfidNameViewModel : BasePopupViewModel
{
    private readonly IRfidService _rfidService;
    /// <summary>
    /// Assigned in OnNavigatedTo from the (rfid, network) tuple that ShowChangeRfidNamePopup passes.
    /// </summary>
    private RfidDto _rfidDto = null!;
    private NetworkDto _networkDto = null!;

    #region Properties

    [ObservableProperty]
    private string _rfidName = null!;
    #endregion

    #region Bindable commands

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
    public ChangeRfidNameViewModel(IRfidService rfidService) : base(null)
    {
        _rfidService = rfidService;
    }

    public override Task OnNavigatedTo(object data)
    {
        (_rfidDto, _networkDto) = ((RfidDto, NetworkDto))data;
        RfidName = _rfidDto.Name;
        return base.OnNavigatedTo(data);
    }
    #endregion

    #region Save and Back
    private async Task InnerSaveCommand()
    {
        try
        {
            if (string.IsNullOrWhiteSpace(RfidName))
            {
                throw new ValidationException(Localizator.Instance["RfidCardNamePlaceholder"]);
            }

            IsBusy = true;

            // The card is renamed on a copy, so the card shown keeps its old name if the service
            // call throws.
            var renamedRfid = _rfidDto.DeepCopy();
            renamedRfid.Name = RfidName.Trim();
            await _rfidService.UpdateRfid(renamedRfid, _networkDto.Uid);

            // Updated only after the service succeeds; the popup then returns the renamed card.
            _rfidDto.Name = renamedRfid.Name;
            await Popup.CloseAsync(_rfidDto);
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
