/*
 * Lets a NetworkViewModel scroll this view's wallbox list by wiring its OnScrollToItem callback
 * whenever it becomes the binding context.
 */
using prilalin.lorremex.common;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Components.FieldSet;
using prilalin.lorremex.Converters;
using prilalin.lorremex.Localizations;

namespace prilalin.lorremex.Features.Network.ContentViews;

public partial class Wallboxes : ContentView
{
    public Wallboxes ()
    {
        InitializeComponent();
    }

    protected override void OnBindingContextChanged ()
    {
        if ( BindingContext != null && BindingContext is NetworkViewModel viewModel )
        {
            // A group index of -1 means idx counts items across the ungrouped list.
            viewModel.OnScrollToItem = ( idx ) => { NetworkWallboxesCollectionView.ScrollTo( idx, -1, animate: true ); };
        }

        base.OnBindingContextChanged();
    }
}
