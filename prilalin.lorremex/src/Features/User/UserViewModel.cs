using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.CustomEventArgs;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;
using EnumUserTab = prilalin.lorremex.Features.User.UserTabsDto.EnumUserTab;

namespace prilalin.lorremex.Features.User;

/// <summary>
/// The "User" tab: the user's recharge sessions (UserViewModel.Recharges.cs), the profile with
/// its edit and delete actions, and the vehicle with its charge plan. Log out is in the title bar.
/// </summary>
public partial class UserViewModel : BaseViewModel
{
    private readonly IUserService _userService;
    private readonly ICountriesService _countriesService;
    private readonly ITelemetryService _telemetryService;
    private readonly IReportService _reportService;
    private readonly IRfidService _rfidService;
    private readonly INetworkService _networkService;

    private bool _isVehicleLoaded;

    /// <summary>
    /// Built in the constructor, so the page can select the first tab while it is being created.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<UserTabsDto> _tabs;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsTransactionSelected), nameof(IsUserDetailSelected), nameof(IsVehicleSelected),
        nameof(IsExportVisible), nameof(IsDownloadVisible))]
    private int _selectedViewIndex;

    [ObservableProperty]
    private string _userName;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsInstaller))]
    private UserDto _user;

    /// <summary>
    /// The country's name in the user's language; the stored name when the country is unknown.
    /// </summary>
    [ObservableProperty]
    private string _userCountry;

    [ObservableProperty]
    private bool _hasToSetCap;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsVehicleAdded), nameof(CanAddVehicleChargeSettings))]
    private VehicleDto _vehicle;

    public bool IsInstaller => User?.UserAttribute?.UserType == UserTypeDto.Installer;

    public bool IsVehicleAdded => Vehicle != null;

    /// <summary>
    /// The charge plan is stored on the backend, so it can only be changed online.
    /// </summary>
    public bool CanAddVehicleChargeSettings => IsVehicleAdded && !IsOffline;

    public bool IsTransactionSelected => SelectedTab == EnumUserTab.Telemetry;
    public bool IsUserDetailSelected => SelectedTab == EnumUserTab.User;
    public bool IsVehicleSelected => SelectedTab == EnumUserTab.Vehicle;

    private EnumUserTab SelectedTab =>
        Tabs != null && SelectedViewIndex >= 0 && SelectedViewIndex < Tabs.Count ? Tabs[SelectedViewIndex].Idx : EnumUserTab.None;

    public UserViewModel(ISendMessages sender, IConnectionService connectionService, IUserService userService,
        ICountriesService countriesService, ITelemetryService telemetryService, IReportService reportService,
        IRfidService rfidService, INetworkService networkService)
        : base(sender, connectionService)
    {
        // This is a root tab page, so it has no back navigation.
        HasBackButton = false;
        _userService = userService;
        _countriesService = countriesService;
        _telemetryService = telemetryService;
        _reportService = reportService;
        _rfidService = rfidService;
        _networkService = networkService;

        Tabs = new ObservableCollection<UserTabsDto>
        {
            new(EnumUserTab.Telemetry, TabTitle(EnumUserTab.Telemetry, null), false),
            new(EnumUserTab.User, TabTitle(EnumUserTab.User, null), false),
            new(EnumUserTab.Vehicle, TabTitle(EnumUserTab.Vehicle, null), false),
        };
        SelectDeselectAllText = Localizator.Instance["SelectAll"];

        // The user service holds its handlers weakly, so these do not keep the page alive.
        _userService.UserUpdated += UserUpdatedEventHandler;
        _userService.LanguageChanged += LanguageChangedEventHandler;
    }

    protected override async Task Appearing()
    {
        await LoadUserAsync();
        await LoadSelectedTabAsync();
        await base.Appearing();
    }

    public override async Task OnNavigatedBack(object parameters)
    {
        // Back from the profile edit or the privacy page: the profile may have changed.
        await LoadUserAsync();
    }

    protected override async void OnConnectivityChange(Microsoft.Maui.Networking.ConnectivityChangedEventArgs e)
    {
        try
        {
            OnPropertyChanged(nameof(CanAddVehicleChargeSettings));
            if (!IsOffline)
            {
                // Back online: what could not be loaded offline is loaded now.
                await LoadSelectedTabAsync();
            }
        }
        catch (Exception ex)
        {
            await ManageExceptionAsync(ex, false, true);
        }
    }

    partial void OnSelectedViewIndexChanged(int value)
    {
        // The tab headers follow at once, even while the previous tab is still loading.
        for (var i = 0; i < Tabs.Count; i++)
        {
            Tabs[i].IsSelected = i == value;
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task TabView_SelectedIndexChanged(int index)
    {
        SelectedViewIndex = index;

        // Leaving the sessions ends a selection started there.
        if (!IsTransactionSelected && IsSelectionMode)
        {
            await UndoSelectionAsync();
        }

        await LoadSelectedTabAsync();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private Task LogOut()
    {
        // App signs out (end-session, tokens removed) and shows the sign-in shell.
        _sender.SendMessage(this, UserMessage.Create(GetType(), UserMessages.Logout));
        return Task.CompletedTask;
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenUserDetailsPage()
    {
        await PushHelper.PushChangeUserPage(this);
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenPrivacyPage()
    {
        await PushHelper.PushModalPrivacyPage(this);
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task DeleteMyData()
    {
        await InnerDeleteMyDataAsync();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenEditVehicleDataPopup()
    {
        if (IsOffline)
        {
            await DisplayAlert(Localizator.Instance[LocConsts.Warning], Localizator.Instance[LocConsts.InternetRequired], Localizator.Instance[LocConsts.Ok]);
            return;
        }

        // With no vehicle yet the popup adds one; it returns the vehicle as saved, or null.
        var vehicle = await PushHelper.ShowEditVehicleDataPopup(this, Vehicle);
        if (vehicle != null)
        {
            Vehicle = vehicle;
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task UpdateSmartPlanning()
    {
        if (!CanAddVehicleChargeSettings)
        {
            return;
        }

        var vehicle = await PushHelper.ShowVehicleSchedulePopup(this, Vehicle);
        if (vehicle != null)
        {
            Vehicle = vehicle;
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task MoreInfo()
    {
        await DisplayAlert(Localizator.Instance["SavingsWithAutomaticProgramming"],
            Localizator.Instance["UpTo40SavingsExplanation"], Localizator.Instance[LocConsts.Ok]);
    }

    private async Task LoadSelectedTabAsync()
    {
        switch (SelectedTab)
        {
            case EnumUserTab.Telemetry:
                await LoadTransactionTab();
                break;
            case EnumUserTab.Vehicle:
                await LoadVehicleAsync();
                break;
        }
    }

    private async Task LoadUserAsync()
    {
        try
        {
            // Offline this is the locally stored user.
            var user = await _userService.FindUserByEmailAsync();
            if (user == null)
            {
                return;
            }

            CountryDto country = null;
            try
            {
                var countries = await _countriesService.GetAllCountries(user.UserAttribute.Language, true);
                country = countries?.FirstOrDefault(x => x.Name == user.UserAttribute.Country);
            }
            catch (Exception e)
            {
                // Without the country list the stored name is shown.
                _logger.LogError(e, "Countries not available");
            }

            User = user;
            UserName = $"{user.UserAttribute.Name} {user.UserAttribute.Surname}".Trim();
            UserCountry = country?.TranslatedName ?? user.UserAttribute.Country;
            HasToSetCap = country?.IsEuropean ?? !string.IsNullOrEmpty(user.UserAttribute.Cap);
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
    }

    private async Task LoadVehicleAsync(bool force = false)
    {
        if (IsOffline || (_isVehicleLoaded && !force))
        {
            return;
        }

        try
        {
            SetBusy();
            // Null when the user has no vehicle yet.
            Vehicle = await _userService.FindVehicleByUserEmailAsync();
            _isVehicleLoaded = true;
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
        finally
        {
            SetNotBusy();
        }
    }

    private async Task InnerDeleteMyDataAsync()
    {
        if (User == null)
        {
            return;
        }

        if (IsOffline)
        {
            await DisplayAlert(Localizator.Instance[LocConsts.Warning], Localizator.Instance[LocConsts.InternetRequired], Localizator.Instance[LocConsts.Ok]);
            return;
        }

        if (!await DisplayAlert(Localizator.Instance[LocConsts.Warning], Localizator.Instance["DeleteMyDataConfirmation"],
                Localizator.Instance["Yes"], Localizator.Instance["No"]))
        {
            return;
        }

        var deleted = false;
        try
        {
            SetBusy();
            // The backend account goes first; the local copy only once the backend has let go.
            deleted = await _userService.DeleteUser(User);
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
        finally
        {
            SetNotBusy();
        }

        if (!deleted)
        {
            return;
        }

        // No account is left to stay signed in with, so the session ends as on log out.
        _sender.SendMessage(this, UserMessage.Create(GetType(), UserMessages.Logout));
    }

    private async void UserUpdatedEventHandler(object sender, EventArgs e)
    {
        await LoadUserAsync();
    }

    private void LanguageChangedEventHandler(object sender, LanguageDtoEventArgs e)
    {
        // The culture comes with the event: the localizator may hear of the change after this.
        var culture = new CultureInfo(e.LanguageDto.LanguageIso);
        foreach (var tab in Tabs)
        {
            tab.Name = TabTitle(tab.Idx, culture);
        }

        SelectDeselectAllText = AppResources.ResourceManager.GetString(AllSelected ? "UnselectAll" : "SelectAll", culture);
    }

    private static string TabTitle(EnumUserTab tab, CultureInfo culture)
    {
        var key = tab switch
        {
            EnumUserTab.Telemetry => "UserTabRecharges",
            EnumUserTab.User => "UserTabDetails",
            _ => "Vehicle",
        };

        return culture == null ? Localizator.Instance[key] : AppResources.ResourceManager.GetString(key, culture) ?? key;
    }
}
