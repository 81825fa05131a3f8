using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Network.Wizard;

/// <summary>
/// First step of the network wizard: name, address, country and time zone. In create mode Next
/// goes on to the electrical step; in edit mode (from the network details page) Next saves the
/// details and returns to that page.
/// </summary>
public partial class NetworkCreateViewModel : BaseViewModel
{
    private readonly ICountriesService _countriesService;
    private readonly IUserService _userService;
    private readonly INetworkService _networkService;

    private IList<IWallboxDto> _wallboxes;
    private IEnumerable<TimeZoneDto> _timeZones;
    private string _culture;

    [ObservableProperty] private NetworkDto _networkDto;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(NextStepDescription))] private bool _isEditMode;
    [ObservableProperty] private bool _hasToSetCap;
    [ObservableProperty] private CountryDto _selectedCountry;
    [ObservableProperty] private TimeZoneDto _selectedTimeZone;

    public string NextStepDescription => IsEditMode ? Localizator.Instance["WizardButtonSave"] : Localizator.Instance["NextBtn"];

    public NetworkCreateViewModel(ISendMessages sender, IConnectionService connectionService,
        ICountriesService countriesService, IUserService userService, INetworkService networkService)
        : base(sender, connectionService)
    {
        _countriesService = countriesService;
        _userService = userService;
        _networkService = networkService;
    }

    public override async Task OnNavigatedTo(object parameters)
    {
        try
        {
            SetBusy();
            var dto = (NetworkCreateDto)parameters;
            IsEditMode = dto.IsEdit;
            // Create mode starts from an empty network with a fresh uid; edit mode works on the
            // copy the details page passed in.
            NetworkDto = IsEditMode ? dto.Network : common.Dtos.NetworkDto.NewEmpty();
            _wallboxes = dto.Wallboxes ?? new List<IWallboxDto>();

            var user = await _userService.FindUserByEmailAsync();
            _culture = user.UserAttribute.Language;

            // A new network is proposed in the user's own country; an edited one keeps its own.
            var countryName = IsEditMode ? NetworkDto.NetworkAttributeDto.Country : user.UserAttribute.Country;
            SelectedCountry = string.IsNullOrWhiteSpace(countryName)
                ? null
                : await _countriesService.GetCountryByDefaultName(countryName, _culture);
            HasToSetCap = SelectedCountry?.IsEuropean ?? false;

            // The server lists the zones and tells which one matches the id sent; with no network
            // zone yet, the device's zone is sent and proposed.
            var timeZones = await _countriesService.GetTimeZones(NetworkDto.NetworkAttributeDto.TimeZone);
            _timeZones = timeZones.TimeZones ?? Enumerable.Empty<TimeZoneDto>();
            var timeZoneId = NetworkDto.NetworkAttributeDto.TimeZone ?? timeZones.UserTimeZoneId;
            SelectedTimeZone = _timeZones.FirstOrDefault(x => x.Id == timeZoneId);
            SetNotBusy();
        }
        catch (Exception e)
        {
            SetNotBusy();
            // Both steps need the countries and zones from the server, so the page is left.
            await ManageExceptionAsync(e, true, true, forceReturn: true);
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenCountryPickerPopup()
    {
        var country = await PushHelper.ShowCountryPickerPopup(this, CountryPickerPopupDto.Create(SelectedCountry, _culture));

        // A cancelled picker returns the country passed in, or null when there was none.
        if (country != null)
        {
            SelectedCountry = country;
            HasToSetCap = SelectedCountry.IsEuropean;
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenTimeZonePickerPopup()
    {
        var timeZone = await PushHelper.ShowTimeZonePickerPopup(this, TimeZonePickerPopupDto.Create(_timeZones, SelectedTimeZone));

        if (timeZone != null)
        {
            SelectedTimeZone = timeZone;
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Next()
    {
        try
        {
            if (!FieldsAreFilled())
            {
                throw new ValidationException(HasToSetCap
                    ? Localizator.Instance["NetworkCreateValidation"]
                    : Localizator.Instance["NetworkCreateValidationNoCap"]);
            }

            SetNetworkParameters();

            if (!IsEditMode)
            {
                // The electrical and photovoltaic steps complete the same DTO and insert it.
                await PushHelper.PushNetworkCreateElectrical(this,
                    NetworkCreateElectricalDto.Create(NetworkDto, _wallboxes, null));
                return;
            }

            if (ConnectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }

            SetBusy();
            await _networkService.UpdateNetworkAsync(NetworkDto);
            SetNotBusy();
            // The details page takes the saved network and the names shown for country and zone.
            await Pop(NetworkDetailsPageDto.Create(NetworkDto, SelectedCountry.TranslatedName,
                SelectedTimeZone.DisplayName, true, _wallboxes));
        }
        catch (Exception e)
        {
            SetNotBusy();
            await ManageExceptionAsync(e, true, true);
        }
    }

    private bool FieldsAreFilled()
    {
        var attributes = NetworkDto.NetworkAttributeDto;
        return !string.IsNullOrWhiteSpace(attributes.DisplayName) &&
               !string.IsNullOrWhiteSpace(attributes.City) &&
               (!HasToSetCap || !string.IsNullOrWhiteSpace(attributes.ZipCode)) &&
               SelectedCountry != null &&
               SelectedTimeZone != null;
    }

    private void SetNetworkParameters()
    {
        var attributes = NetworkDto.NetworkAttributeDto;
        attributes.DisplayName = attributes.DisplayName.Trim();
        attributes.Country = SelectedCountry.Name;
        attributes.TimeZone = SelectedTimeZone.Id;
        // A postal code only applies to European countries, so a stale one is cleared.
        if (!HasToSetCap)
        {
            attributes.ZipCode = string.Empty;
        }
    }
}
