/*
 * Gives the Recharges content view a parameterless constructor that only builds its XAML layout,
 * with no data or services attached.
 */
using CommunityToolkit.Maui.Core;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Presentation.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using prilalin.lorremex.Features.Wallbox.Bindings;
using prilalin.lorremex.Features.Wallbox.Details.Popups;

namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews;

public partial class Recharges : ContentView
{
    #region initialize
    public Recharges()
    {
        // Creates the controls declared in the view's XAML; named elements stay null until this
        // call runs.
        InitializeComponent();
    }
    #endregion
}
