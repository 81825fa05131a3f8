/*
 * Backs a country picker popup. OnNavigatedTo reads the culture, the current country and the cache
 * flag from the passed dto, then loads the full list through the countries service. Typing three
 * or more characters swaps in a filtered list from the service, and going back under three
 * characters restores the full list only when a filter is in effect. Both lists pin the selected
 * country at index 0, and SelectCountry keeps each item's IsSelected flag in step with
 * SelectedCountry.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.Dto;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Auth
{
    public partial class CountryPickerViewModel(
        ICountriesService countriesService
    ) : BasePopupViewModel
    {
        [ObservableProperty]
        private string _textToSearch = null!;

        [ObservableProperty]
        private string _currentLanguage = null!;

        [ObservableProperty]
        private bool _isListFiltered;

        [ObservableProperty]
        private bool _useCache;

        [ObservableProperty]
        private ObservableCollection<SelectableCountryDto> _countries = null!;

        [ObservableProperty]
        private SelectableCountryDto? _selectedCountry;

        internal CountryPickerPopupDto InputDto { get; set; } = null!;

        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task TextChanged() => await InnerFilter();

        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task ConfirmCountry() => await InnerConfirm();

        [RelayCommand]
        private void SelectCountry()
        {
            // Every flag is cleared first so at most one item stays marked; if SelectedCountry is
            // not an item of Countries, IndexOf returns -1 and nothing is marked.
            if (SelectedCountry != null && Countries != null)
            {
                foreach (var country in Countries)
                {
                    country.IsSelected = false;
                }

                int selectedCountryIndex = Countries.IndexOf(SelectedCountry);

                if (selectedCountryIndex >= 0)
                {
                    Countries[selectedCountryIndex].IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Backing out closes with the country that was passed in, not with the one highlighted in
        /// the list.
        /// </summary>
        public override async Task NavigateBack() =>
            await Popup.CloseAsync(InputDto?.CountryDto?.CountryDto);

        public override async Task OnNavigatedTo(object? data = null)
        {
            try
            {
                IsBusy = true;

                // Any data that is not a CountryPickerPopupDto throws here, and the catch reports
                // it before any list is loaded.
                InputDto = (CountryPickerPopupDto)data!;

                CurrentLanguage = InputDto.Culture;
                SelectedCountry = InputDto.CountryDto;
                UseCache = InputDto.UseCache;

                await InnerResetCountries();
            }
            catch (Exception ex)
            {
                await ManageExceptionAsync(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task InnerResetCountries()
        {
            // Assigning a new collection rather than clearing the old one raises a property
            // change, so bound views pick up the new instance.
            Countries = [];

            var countries = await countriesService.GetAllCountries(CurrentLanguage, UseCache);

            if (countries.SafeAny())
            {
                foreach (var country in countries)
                {
                    Countries.Add(new SelectableCountryDto
                    {
                        CountryDto = country,
                        IsSelected = SelectedCountry != null
                                     && country.Name.Equals(SelectedCountry.CountryDto.Name)
                    });
                }
            }

            if (SelectedCountry != null)
            {
                // Re-resolve the selection against the freshly built items so that Remove and
                // Insert below act on the same instance held in Countries. If no loaded country
                // matches the name, the current selection is kept and inserted at the top.
                var matchedCountry = Countries.FirstOrDefault(x => x.CountryDto.Name.Equals(SelectedCountry.CountryDto.Name));

                if (matchedCountry != null)
                {
                    SelectedCountry = matchedCountry;
                    Countries.Remove(SelectedCountry);
                }

                Countries.Insert(0, SelectedCountry);
            }

            // Clearing the flag stops later short search texts from reloading the full list again.
            IsListFiltered = false;
        }

        private async Task InnerConfirm() =>
            await Popup.CloseAsync(SelectedCountry?.CountryDto);

        private async Task InnerFilter()
        {
            // For example, after a filter, typing "ab" reloads the full list once, and typing "a"
            // next returns at once because IsListFiltered is now false.
            if (TextToSearch.Length < 3)
            {
                if(!IsListFiltered)
                    return;

                await InnerResetCountries();
                return;
            }

            // Offline, the user is warned and the current list stays as it is.
            if (IsOffline)
            {
                await DisplayAlert(Localizator.Instance["Warning"],
                                      Localizator.Instance["InternetRequired"],
                                      Localizator.Instance["Ok"]);
                return;
            }

            try
            {
                var countries = await countriesService.GetFilteredCountries(CurrentLanguage, TextToSearch, UseCache);

                // The list is replaced only after the fetch succeeds, so a failed call leaves the
                // previous items in place.
                Countries = [];

                foreach (var country in countries)
                {
                    // The selected country is skipped here and inserted at the top below, so it
                    // shows once whether or not it matches the search text.
                    if (SelectedCountry == null || !country.Name.Equals(SelectedCountry.CountryDto.Name))
                    {
                        Countries.Add(new SelectableCountryDto
                        {
                            CountryDto = country,
                            IsSelected = false
                        });
                    }
                }

                if (SelectedCountry != null)
                {
                    Countries.Insert(0, SelectedCountry);
                }

                IsListFiltered = true;
            }
            catch (ConnectivityException ex)
            {
                // A connectivity failure also closes the popup and returns the original country,
                // while any other failure leaves the popup open.
                await ManageExceptionAsync(ex);
                await NavigateBack();
            }
            catch (Exception ex)
            {
                await ManageExceptionAsync(ex);
            }
        }
    }
}
