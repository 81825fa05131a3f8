using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.common.Requests;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Auth;

/// <summary>
/// Creates a new account from the registration form; the new user then signs in from the login
/// page.
/// </summary>
public partial class RegistrationViewModel : BaseViewModel
{
    private readonly IAuthService _authService;
    private readonly ILanguageService _languageService;

    public RegistrationViewModel(ISendMessages sender, IConnectionService connectionService, IAuthService authService, ILanguageService languageService)
        : base(sender, connectionService)
    {
        _authService = authService;
        _languageService = languageService;
    }

    [ObservableProperty]
    private string _name;

    [ObservableProperty]
    private string _surname;

    [ObservableProperty]
    private string _email;

    [ObservableProperty]
    private string _password;

    [ObservableProperty]
    private string _confirmPassword;

    [ObservableProperty]
    private string _phoneNumber;

    [ObservableProperty]
    private string _address;

    [ObservableProperty]
    private string _city;

    [ObservableProperty]
    private string _cap;

    [ObservableProperty]
    private CountryDto? _selectedCountry;

    [ObservableProperty]
    private bool _hasToSetCap;

    [ObservableProperty]
    private bool _isInstaller;

    [ObservableProperty]
    private bool _isAppPrivacyAccepted;

    [ObservableProperty]
    private bool _isCommercialPrivacyAccepted;

    private string _vatNumber;

    /// <summary>
    /// Written out because the page binds the upper-case name.
    /// </summary>
    public string VATNumber
    {
        get => _vatNumber;
        set => SetProperty(ref _vatNumber, value);
    }

    // This method form is to avoid case when user clicks multiple times on the button
    [RelayCommand(AllowConcurrentExecutions = false)]
    async Task OpenCountryPickerPopupAsync()
    {
        try
        {
            var country = await PushHelper.ShowCountryPickerPopup(
                this,
                CountryPickerPopupDto.Create(SelectedCountry, RegistrationCulture()));

            if (country != null)
            {
                SelectedCountry = country;
                // A postal code is asked for exactly when the picked country is European. A
                // cancelled picker leaves both values unchanged.
                HasToSetCap = SelectedCountry.IsEuropean;
            }
        }
        catch (Exception ex)
        {
            await ManageExceptionAsync(ex);
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenPrivacyPage()
    {
        await PushHelper.PushModalPrivacyPage(this);
    }

    // This method form is to avoid case when user clicks multiple times on the button
    [RelayCommand(AllowConcurrentExecutions = false)]
    async Task RegistrationAsync()
    {
        await InnerRegistrationAsync();
    }

    async Task InnerRegistrationAsync()
    {
        // Stays null when an exception was already reported, so only a real answer of the service
        // gets the outcome alert.
        bool? registered = null;
        try
        {
            SetBusy();
            var request = BuildRequest();
            var brokenRule = RegistrationRules.FirstBrokenRule(request, ConfirmPassword, HasToSetCap);
            if (brokenRule != null)
            {
                throw new ValidationException(Localizator.Instance[brokenRule]);
            }

            if (ConnectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }

            registered = await _authService.RegisterAsync(request);
        }
        catch (Exception ex)
        {
            await ManageExceptionAsync(ex);
        }
        finally
        {
            // Busy is cleared before the alert so the indicator does not stay up while the dialog
            // waits for the user.
            SetNotBusy();
        }

        if (registered == true)
        {
            await DisplayAlert(
                Localizator.Instance["Info"],
                Localizator.Instance["RegistrationCompleted"],
                Localizator.Instance["Ok"]);
            await NavigateBack();
        }
        else if (registered == false)
        {
            // The service turns every failure, a taken email included, into false.
            await DisplayAlert(
                Localizator.Instance["Warning"],
                Localizator.Instance["RegistrationFailed"],
                Localizator.Instance["Ok"]);
        }
    }

    private RegistrationRequest BuildRequest()
    {
        return new RegistrationRequest
        {
            Email = Email?.Trim(),
            Name = Name?.Trim(),
            Surname = Surname?.Trim(),
            Password = Password,
            Address = Address,
            // A postal code only applies to European countries, so one typed for another country
            // is not sent.
            Cap = HasToSetCap ? Cap?.Trim() : string.Empty,
            City = City,
            Telefono = PhoneNumber,
            Country = SelectedCountry?.Name,
            PrivacyAccepted = IsAppPrivacyAccepted,
            MarketingAccepted = IsCommercialPrivacyAccepted,
            // Technician is the installer type; a customer keeps no VAT number.
            UserType = IsInstaller ? UserTypeDto.Technician : UserTypeDto.Undefined,
            VatNumber = IsInstaller ? VATNumber?.Trim() : null
        };
    }

    /// <summary>
    /// No user is signed in yet, so the countries come in the device language when the app has
    /// it, else in English, the rule the language service applies to a new user.
    /// </summary>
    private string RegistrationCulture()
    {
        var deviceLanguage = _languageService.GetAvailableLanguage()
            .FirstOrDefault(l => l.LanguageIso == CultureInfo.CurrentUICulture.Name);
        return deviceLanguage?.LanguageIso ?? "en-US";
    }
}
