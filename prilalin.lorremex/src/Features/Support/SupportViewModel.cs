/*
 * View model for the support screen, opening language-specific manual and support pages in the
 * system browser once connectivity is confirmed. A private busy flag shared by both commands makes
 * either one return at once while the other runs. Any failure, including the ConnectivityException
 * raised when offline, goes to ManageExceptionAsync.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace prilalin.lorremex.Features.Support;

public partial class SupportViewModel : BaseViewModel
{
    private readonly ILanguageService _languageService;
    [ObservableProperty] private string _appVersion = $"V. {AppVersionHelper.GetVersion()}";
    /// <summary>
    /// Shared by both commands, unlike AllowConcurrentExecutions, which only stops the same command
    /// overlapping with itself.
    /// </summary>
    private bool IsBusy;

    public SupportViewModel(ISendMessages sender, IConnectionService connectionService,
        ILanguageService languageService)
        : base(sender, connectionService)
    {
        _languageService = languageService;
        HasBackButton = false;
    }

    public override async Task OnNavigatedTo(object? parameters)
    {
        // No DTO means the back button stays hidden.
        if (parameters is null)
        {
            HasBackButton = false;
            return;
        }

        // A direct cast, so a parameter of another type throws InvalidCastException.
        var supportPageDto = (SupportPageDto)parameters;
        HasBackButton = supportPageDto.FromNetwork;
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenManuals()
    {
        if (IsBusy) return;
        IsBusy = true;

        try
        {
            if (ConnectionService.IsDisconnected()) throw new ConnectivityException();

            await Browser.OpenAsync(await _languageService.GetManualUriStringByCurrentLanguage());
        }
        catch (Exception ex)
        {
            await ManageExceptionAsync(ex);
        }

        // Sits after the catch, so the flag clears whether the browser opened or an exception was
        // handled.
        IsBusy = false;
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenSupport()
    {
        if (IsBusy) return;
        IsBusy = true;

        try
        {
            if (ConnectionService.IsDisconnected()) throw new ConnectivityException();

            await Browser.OpenAsync(await _languageService.GetSupportUriStringByCurrentLanguage());
        }
        catch (Exception ex)
        {
            await ManageExceptionAsync(ex);
        }

        IsBusy = false;
    }
}
