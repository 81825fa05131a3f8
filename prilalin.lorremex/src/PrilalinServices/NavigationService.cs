using CommunityToolkit.Maui.Core;

namespace prilalin.lorremex.PrilalinServices;

public interface INavigationService
{
    Task GoToAsync<T>(object data) where T : Page;
    Task GoBackAsync(object data = null);
    Task PopToRootAsync();
    Task<T> ShowPopupAsync<T, TViewModel>(object data) where T : class where TViewModel : BasePopupViewModel;
    Task ShowPopupAsync<TViewModel>(object data) where TViewModel : BasePopupViewModel;
}

/// <summary>
/// Pages come from the app's container, so each gets its registered view model, and are pushed on
/// the current Shell; the data travels to the view model of the page shown.
/// </summary>
public class NavigationService : INavigationService
{
    private readonly IServiceProvider _services;
    private readonly IPopupService _popupService;

    public NavigationService(IServiceProvider services, IPopupService popupService)
    {
        _services = services;
        _popupService = popupService;
    }

    public async Task GoToAsync<T>(object data) where T : Page
    {
        var page = _services.GetRequiredService<T>();
        await Shell.Current.Navigation.PushAsync(page);

        if (page.BindingContext is INavigableTo viewModel)
            await viewModel.OnNavigatedTo(data);
    }

    public async Task GoBackAsync(object data = null)
    {
        await Shell.Current.Navigation.PopAsync();

        if (Shell.Current.CurrentPage?.BindingContext is INavigableBack viewModel)
            await viewModel.OnNavigatedBack(data);
    }

    public Task PopToRootAsync() => Shell.Current.Navigation.PopToRootAsync();

    /// <summary>
    /// Completes with what the popup's view model closed it with, when that is a T.
    /// </summary>
    public async Task<T> ShowPopupAsync<T, TViewModel>(object data)
        where T : class
        where TViewModel : BasePopupViewModel
    {
        Task navigated = Task.CompletedTask;
        var closed = _popupService.ShowPopupAsync<TViewModel>(viewModel => navigated = viewModel.OnNavigatedTo(data));
        await navigated;

        return await closed as T;
    }

    public Task ShowPopupAsync<TViewModel>(object data) where TViewModel : BasePopupViewModel =>
        ShowPopupAsync<object, TViewModel>(data);
}
