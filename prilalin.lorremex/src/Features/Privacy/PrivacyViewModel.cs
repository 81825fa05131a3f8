using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Models;
using prilalin.lorremex.services.Helpers;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.Shells;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.Features.Privacy;

public partial class PrivacyViewModel : BaseViewModel
{
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ContinueCommand))]
    private bool _privacyAccepted;

	/// <summary>
	/// True when this page has to collect the acceptance (shows the check box and Continue);
	/// otherwise it only shows the policy.
	/// </summary>
	[ObservableProperty]
	private bool _mustAcceptPrivacy;

	[ObservableProperty]
	private string _privacyPageSource;

	private readonly IUserService _userService;
	private readonly IPrivacyRepository _privacyRepository;
	private readonly ILanguageService _languageService;
	private readonly IPrivacyService _privacyService;
	private readonly ISecureStorageHelper _secureStorageHelper;


	public PrivacyViewModel(
		ISendMessages sender,
		IConnectionService connectionService,
		IUserService userService,
		IPrivacyRepository privacyRepository,
		ILanguageService languageService,
		IPrivacyService privacyService,
		ISecureStorageHelper secureStorageHelper
	) : base(
		sender: sender,
		connectionService: connectionService
	)
	{
		_userService = userService;
		_privacyRepository = privacyRepository;
		_languageService = languageService;
		_privacyService = privacyService;
		_secureStorageHelper = secureStorageHelper;
	}


	/// <summary>
	/// Disallowing concurrent runs keeps repeated taps from inserting duplicate acceptance records
	/// while one is still in progress.
	/// </summary>
	[RelayCommand(AllowConcurrentExecutions = false, CanExecute = nameof(PrivacyAccepted))]
	async Task Continue()
	{
		await InnerContinue();
	}


	public override async Task OnNavigatedTo(object data = null)
	{
		await GetPrivacyPageSource();
		MustAcceptPrivacy = await PrivacyIsToAccept();
	}


	/// <summary>
	/// The login page opens this page right after a sign-in when the signed-in user has not accepted
	/// the policy with this app version; opened from the login link before any sign-in, or from the
	/// user pages, it only shows the policy. Offline the policy cannot be shown, so nothing is asked.
	/// </summary>
	async Task<bool> PrivacyIsToAccept()
	{
		try
		{
			if (Shell.Current is not AuthShell || ConnectionService.IsDisconnected() || !await _secureStorageHelper.ExistsToken())
			{
				return false;
			}

			return !await _privacyService.HasUserAcceptedThePrivacy();
		}
		catch (Exception ex)
		{
			// A stored token without a readable user counts as no sign-in.
			_logger.LogError(ex, "Privacy acceptance check failed");
			return false;
		}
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
