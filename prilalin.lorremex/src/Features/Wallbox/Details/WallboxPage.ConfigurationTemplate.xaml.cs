/*
 * Builds a data template that places a Configuration content view in a one-cell grid and binds the
 * view's context to the ConfigurationVM property of the nearest ancestor whose binding context is
 * a WallboxPageViewModel.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Wallbox.Details;

public partial class WallboxPage : BasePage
{
    private static DataTemplate CreateConfigurationTemplate() => new(() =>
    {
        var configuration = new ContentViews.Configuration();
        // The relative source is resolved by walking up the visual tree, so the binding only gets
        // a value once the generated content sits under such an ancestor.
        configuration.SetBinding(
            BindingContextProperty,
            new Binding("ConfigurationVM", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(WallboxPageViewModel))));

        // A single star row and column let the configuration view fill all the space it is given.
        return new Grid() {
            ColumnDefinitions = [
                new() { Width = GridLength.Star },
            ],
            RowDefinitions = [
                new() { Height = GridLength.Star },
            ],
            Children = {
                configuration,
            }
        };
    });
}
