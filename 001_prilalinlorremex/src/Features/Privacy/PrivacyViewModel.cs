using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.common.Resources.Strings;
using prilalin.lorremex.common.Resources.Utils;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Models;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.Features.Privacy;

public partial class PrivacyViewModel : BaseViewModel
{
    [ObservableProperty]
    private bool _privacyAccepted;

	[ObservableProperty]
	private string _privacyPageSource;

	private readonly IUserService _userService;
	private readonly IPrivacyRepository _privacyRepository;
	private readonly ILanguageService _languageService;


	public PrivacyViewModel(
		ISendMessages sender,
		IConnectionService connectionService,
		IUserService userService,
		IPrivacyRepository privacyRepository,
		ILanguageService languageService
	) : base(
		sender: sender,
		connectionService: connectionService
	)
	{
		_userService = userService;
		_privacyRepository = privacyRepository;
		_languageService = languageService;
	}


	/// <summary>
	/// Disallowing concurrent runs keeps repeated taps from inserting duplicate acceptance records
	/// while one is still in progress.
	/// </summary>
	[RelayCommand(AllowConcurrentExecutions = false)]
	async Task Continue()
	{
		await InnerContinue();
	}


	public override async Task OnNavigatedTo(object data = null)
	{
		await GetPrivacyPageSource();
	}


	async Task GetPrivacyPageSource()
	{
		try
		{
			// When offline, the page source is left unchanged and the error is reported with its
			// fixed user message.
			if (ConnectionService.IsDisconnected())
			{
				throw new ConnectivityException();
			}


			PrivacyPageSource = _languageService.GetPrivacyPageByCurrentLanguage();
		}
		catch (Exception ex)
		{
			await ManageExceptionAsync(ex);
		}
	}


	async Task InnerContinue()
	{
		var email = await _userService.GetCurrentUserEmail();
		var acceptanceDate = DateTime.UtcNow;
		var appVersion = AppVersionHelper.GetVersion();

		var privacy = new prilalin.lorremex.repositories.Models.Privacy
		{
			Email = email,
			AcceptanceDate = acceptanceDate,
			AppVersion = appVersion
		};

		// The acceptance is stored before navigating, so a failed insert throws out of the command
		// and leaves the user on this page.
		await _privacyRepository.InsertAsync(privacy);

		// Posted to the main thread so the tab change runs on the UI thread wherever the preceding
		// awaits resumed.
		MainThread.BeginInvokeOnMainThread(() =>
		{
			_sender.SendMessage(this, TabMessage.Create(GetType(), TabMessages.MainPage));
		});
	}
}
