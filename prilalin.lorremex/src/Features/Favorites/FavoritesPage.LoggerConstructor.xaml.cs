/*
 * Connects a FavoritesPage to its FavoritesViewModel and logger. The view model becomes the
 * binding context before the XAML loads, and Appearing is awaited whenever the page shows.
 */
using prilalin.lorremex.BLE;
using prilalin.lorremex.Dto;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.Features.Favorites;

public partial class FavoritesPage
{
    private FavoritesViewModel _vm;
    
    public FavoritesPage(FavoritesViewModel vm, ILogger<FavoritesPage> logger)
	{
        _vm = vm;
        BindingContext = vm;
		InitializeComponent();

		this._logger = logger;
	}

    protected override async void OnAppearing()
    {
        await Appearing();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
    }
}
