/*
 * Forces an app update: one command opens the platform's store listing, while the back button is
 * hidden and back navigation does nothing, so the user cannot leave this screen.
 */
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Home;

public partial class UpdateAppVersionViewModel(ISendMessages sender, IConnectionService connectionService) : BaseViewModel(sender, connectionService, null)
{
    /// <summary>
    /// Without concurrent runs, the generated command stays disabled while a launch is pending, so
    /// repeated taps don't open the store twice.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task GoToStore()
    {
        await InnerGoToStore();
    }

    public override Task OnNavigatedTo(object parameters)
    {
        // The app cannot be used until it is updated, so there is nowhere to go back to.
        HasBackButton = false;
        return base.OnNavigatedTo(parameters);
    }

    public override Task NavigateBack() => Task.CompletedTask;

    private async Task InnerGoToStore()
    {
        await Launcher.TryOpenAsync(DeviceInfo.Platform == DevicePlatform.Android
            ? "https://play.google.com/store/apps/details?id=com.example.app"
            : "https://apps.apple.com/app/example-app/id0000000000");
    }
}
