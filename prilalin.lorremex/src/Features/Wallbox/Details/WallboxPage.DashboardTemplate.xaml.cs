/*
 * Builds a data template whose every instance is a one-cell grid holding a Dashboard bound to the
 * DashboardVM of the nearest WallboxPageViewModel ancestor context.
 */
using Microsoft.Maui.Devices;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using Microsoft.Maui.Graphics;
namespace prilalin.lorremex.Features.Wallbox.Details;

using prilalin.lorremex.Components;
using prilalin.lorremex.Features.Home;
using prilalin.lorremex.Features.Wallbox;
using prilalin.lorremex.BLE;
using prilalin.lorremex.Features.Wallbox.Details.ContentViews;
using prilalin.lorremex.common;

public partial class WallboxPage : BasePage
{
    /// <summary>
    /// Each call returns a new DataTemplate, and its lambda runs for each instance, so no grid or
    /// Dashboard is shared between instances.
    /// </summary>
    private static DataTemplate CreateDashboardTemplate() => new DataTemplate(() =>
    {
        // A single star row and column let the dashboard fill all the space given to the template.
        var grid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star) },
            RowDefinitions = { new RowDefinition(GridLength.Star) },
        };

        var dashboard = new Dashboard();
        // The context is found by walking up the ancestors rather than inherited, so the dashboard
        // reaches the page view model even when the template's own context is something else.
        dashboard.SetBinding(
            BindableObject.BindingContextProperty,
            new Binding(
                "DashboardVM",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(WallboxPageViewModel))));

        grid.Children.Add(dashboard);
        return grid;
    });
}
