// Stand-in for CommunityToolkit.Maui's popup service (not served here): shows the popup registered with
// AddTransientPopup for a view model type, on the current page, and returns the popup's result.
using System.ComponentModel;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Core
{
    public interface IPopupService
    {
        /// <summary>Creates the popup registered for TViewModel, lets the caller prepare its view model, shows it
        /// and completes with the result the popup was closed with.</summary>
        Task<object> ShowPopupAsync<TViewModel>(Action<TViewModel> onPresenting = null, CancellationToken token = default)
            where TViewModel : INotifyPropertyChanged;
    }
}

namespace CommunityToolkit.Maui
{
    public class PopupService : IPopupService
    {
        static readonly Dictionary<Type, Type> viewModelToView = new();

        readonly IServiceProvider services;

        public PopupService(IServiceProvider services)
        {
            this.services = services;
        }

        internal static void AddMapping(Type viewModelType, Type popupType)
        {
            lock (viewModelToView)
            {
                viewModelToView[viewModelType] = popupType;
            }
        }

        public Task<object> ShowPopupAsync<TViewModel>(Action<TViewModel> onPresenting = null, CancellationToken token = default)
            where TViewModel : INotifyPropertyChanged
        {
            Type popupType;
            lock (viewModelToView)
            {
                if (!viewModelToView.TryGetValue(typeof(TViewModel), out popupType))
                {
                    throw new InvalidOperationException($"No popup is registered for {typeof(TViewModel).FullName}; use AddTransientPopup.");
                }
            }

            var popup = (Popup)services.GetRequiredService(popupType);
            if (popup.BindingContext is not TViewModel viewModel)
            {
                throw new InvalidOperationException($"{popupType.Name}.BindingContext must be a {typeof(TViewModel).Name}.");
            }

            onPresenting?.Invoke(viewModel);
            return CurrentPage().ShowPopupAsync(popup, token);
        }

        static Page CurrentPage()
        {
            var page = Application.Current?.Windows.FirstOrDefault()?.Page
                ?? throw new InvalidOperationException("There is no page to show the popup on.");
            if (page.Navigation.ModalStack.LastOrDefault() is Page modal)
            {
                page = modal;
            }
            if (page is Shell shell && shell.CurrentPage is not null)
            {
                page = shell.CurrentPage;
            }
            return page;
        }
    }
}
