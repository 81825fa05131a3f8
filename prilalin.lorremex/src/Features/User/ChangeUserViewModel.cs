/*
 * Lets the signed-in user edit their profile's country, language and installer/customer type, then
 * save it. OnNavigatedTo loads the user, the country list and the language list and sets the
 * selections. The picker commands change those selections, and SaveChangesAsync copies them onto
 * User, validates and sends it to the user service. HasToSetCap follows whether the selected
 * country is European. It decides which validation message is shown and whether the Cap field is
 * kept on save.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.User;

public partial class ChangeUserViewModel : BaseViewModel
{
    private readonly IUserService _userService;
    private readonly ICountriesService _countriesService;
    private readonly ILanguageService _languageService;

    public ChangeUserViewModel(ISendMessages sender, IConnectionService connectionService, IUserService userService, ICountriesService countriesService, ILanguageService languageService) 
        : base(sender, connectionService)
    {
        _userService = userService;
        _countriesService = countriesService;
        _languageService = languageService;
    }


    [ObservableProperty]
    private UserDto _user;

    [ObservableProperty]
    private List<CountryDto> _countries = default!;

    [ObservableProperty]
    private CountryDto? _selectedCountry;

    [ObservableProperty]
    private LanguageDto? _selectedLanguage;

    [ObservableProperty]
    private bool _hasToSetCap;

    [ObservableProperty]
    private bool _isInstaller;

    /// <summary>
    /// Runs whenever User is assigned, so IsInstaller always starts from the loaded user type;
    /// SaveChangesAsync later writes the toggle back to UserType.
    /// </summary>
    partial void OnUserChanged(UserDto value)
    {
        IsInstaller = value.UserAttribute.UserType == UserTypeDto.Installer;
    }

    // This method form is to avoid case when user clicks multiple times on the button
    [RelayCommand(AllowConcurrentExecutions = false)]
    async Task OpenCountryPickerPopupAsync()
    {
        await InnerOpenCountryPopupPicker();
    }

    async Task InnerOpenCountryPopupPicker()
    {
        // The popup gets the current selection and the user's stored language. A null result means
        // the popup closed without a choice, which keeps the previous country and Cap requirement.
        var country = await PushHelper.ShowCountryPickerPopup(
            this,
            CountryPickerPopupDto.Create(SelectedCountry, User.UserAttribute.Language, requireInstaller:true));

        if (country != null)
        {
            SelectedCountry = country;
            HasToSetCap = SelectedCountry.IsEuropean;
        }
    }

    // This method form is to avoid case when user clicks multiple times on the button
    [RelayCommand(AllowConcurrentExecutions = false)]
    async Task SaveChangesAsync()
    {
        await InnerSaveChangesAsync();
    }
    
    async Task InnerSaveChangesAsync()
    {
        // Starts true so the finally block shows the success alert and navigates back only when
        // every check and UpdateUserAsync finished without throwing.
        var error = true;
        try
        {
            SetBusy();
            // Field validation runs before the connectivity check, so a user who is offline with
            // empty fields sees the validation message first.
            if (!UserFieldsAreCorrectlyFilled())
            {
                throw new ValidationException(HasToSetCap ? 
                    Localizator.Instance["EditUserValidation"] : 
                    Localizator.Instance["EditUserValidationNoCap"]);
            }

            if (ConnectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }


            User.UserAttribute.Country = SelectedCountry.Name;
            // Compared before the overwrite on the next line. For example, a stored "it" with "en"
            // selected gives true, and UpdateUserAsync receives the new language; with no change
            // it receives null.
            var needsToChangeLanguage = User.UserAttribute.Language != SelectedLanguage.LanguageIso;
            User.UserAttribute.Language = SelectedLanguage.LanguageIso;
            User.UserAttribute.UserType = IsInstaller ? UserTypeDto.Installer : UserTypeDto.Customer;
            if (!IsInstaller)
            {
                User.UserAttribute.VatNumber = null;
            }

            // Outside Europe no Cap is required, so any previously stored value is replaced with
            // an empty string rather than saved.
            if (!SelectedCountry.IsEuropean)
            {
                User.UserAttribute.Cap = string.Empty;
            }
            
            // Runs after VatNumber was cleared for customers, so only an installer can fail this
            // rule.
            if (!UserRules.InstallerHasVatNumber(IsInstaller, User.UserAttribute.VatNumber))
            {
                throw new ValidationException(Localizator.Instance["RegistrationValidationInstaller"]);
            }

            await _userService.UpdateUserAsync(User, needsToChangeLanguage ? SelectedLanguage : null);
            
            error = false;
        }
        catch (Exception ex)
        {
            await ManageExceptionAsync(ex);
        }
        finally
        {
            // Busy state is cleared before the alert, so the success dialog is not shown behind
            // the busy indicator.
            SetNotBusy();
            if (!error)
            {
                await DisplayAlert(
                    Localizator.Instance["Info"],
                    Localizator.Instance["UserUpdated"],
                    Localizator.Instance["Ok"]);
                await NavigateBack();
            }

        }
    }

    // This method form is to avoid case when user clicks multiple times on the button
    [RelayCommand(AllowConcurrentExecutions = false)]
    async Task SelectLanguageAsync()
    {
        try
        {
            var languages = _languageService.GetAvailableLanguage();
            // The action sheet lists each language's display string with Back as the cancel button
            // and no destructive button; it returns the chosen text.
            var selected = await DisplayActionSheet(
                Localizator.Instance["ChangeLanguage"],
                Localizator.Instance["Back"], null,
                languages.Select(s => s.LanguageString).ToArray());

            // An empty result or Back leaves the current language selected.
            if (string.IsNullOrEmpty(selected) || selected == Localizator.Instance["Back"])
            {
                return;
            }

            // Matches on display text, so Single throws if no language or more than one language
            // has that text; ManageExceptionAsync reports the error.
            SelectedLanguage = languages.Single(s => s.LanguageString == selected);
        }
        catch (Exception ex)
        {
            await ManageExceptionAsync(ex);
        }
    }

    private bool UserFieldsAreCorrectlyFilled()
    {
        // An installer without a VAT number used to pass here with empty fields; the VAT number
        // has its own check once the fields are filled.
        return UserRules.ProfileFieldsAreFilled(User, HasToSetCap, SelectedCountry, SelectedLanguage);
    }

    public override async Task OnNavigatedTo(object? parameters)
    {
        try
        { 
            // Setting User here also sets IsInstaller through OnUserChanged.
            User = await _userService.FindUserByEmailAsync();
            var countries = await _countriesService.GetAllCountries(User.UserAttribute.Language, true);
            Countries = countries.ToList();
            // Countries are matched by name in the user's language. If nothing matches,
            // SelectedCountry stays null and HasToSetCap becomes false below.
            SelectedCountry = Countries?.FirstOrDefault(x => x.Name.Equals(User.UserAttribute.Country));
            var languages = _languageService.GetAvailableLanguage();
            // First throws when the stored ISO code is not among the available languages; the
            // general catch then reports it and the page stays open.
            SelectedLanguage = languages.First(o => o.LanguageIso == User.UserAttribute.Language);
            HasToSetCap = SelectedCountry?.IsEuropean ?? false;
        }
        catch (ConnectivityException ex)
        {
            // Only a connectivity failure leaves the page after being reported; other errors keep
            // the user on it.
            await ManageExceptionAsync(ex);
            await NavigateBack();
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
}
