/*
 * Favorites page whose constructor receives its view model and uses it as the binding source.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Favorites;

public partial class FavoritesPage : BasePage
{
    public FavoritesPage(FavoritesViewModel vm)
    {
        // Assigned before InitializeComponent, so bindings in the XAML resolve against this view
        // model when they are created.
        BindingContext = vm;
        InitializeComponent();
    }
}
