// Stand-in for CommunityToolkit.Maui (not served here): UseMauiCommunityToolkit and the service
// registrations the app calls (AddTransient<TView,TViewModel>, AddTransientWithShellRoute, AddTransientPopup).
using System.ComponentModel;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    /// <summary>Registers the popup service that shows popups by their view model type.</summary>
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder)
    {
        builder.Services.TryAddSingleton<IPopupService, PopupService>();
        return builder;
    }
}

public static class ServiceCollectionExtensions
{
    /// <summary>Registers a view and its view model, each a new instance on every resolution.</summary>
    public static IServiceCollection AddTransient<TView, TViewModel>(this IServiceCollection services)
        where TView : BindableObject
        where TViewModel : class, INotifyPropertyChanged
    {
        services.AddTransient<TView>();
        services.AddTransient<TViewModel>();
        return services;
    }

    /// <summary>Registers a view and its view model and the Shell route that creates the view.</summary>
    public static IServiceCollection AddTransientWithShellRoute<TView, TViewModel>(this IServiceCollection services, string route)
        where TView : BindableObject
        where TViewModel : class, INotifyPropertyChanged
    {
        services.AddTransient<TView, TViewModel>();
        Routing.RegisterRoute(route, typeof(TView));
        return services;
    }

    /// <summary>Registers a popup and its view model, and remembers which popup shows that view model.</summary>
    public static IServiceCollection AddTransientPopup<TPopupView, TPopupViewModel>(this IServiceCollection services)
        where TPopupView : Popup
        where TPopupViewModel : class, INotifyPropertyChanged
    {
        PopupService.AddMapping(typeof(TPopupViewModel), typeof(TPopupView));
        services.AddTransient<TPopupView>();
        services.AddTransient<TPopupViewModel>();
        return services;
    }
}
