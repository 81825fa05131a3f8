/*
 * A content view with no logic of its own; its layout comes entirely from the paired XAML markup.
 */
using prilalin.lorremex.Components.Content;
using prilalin.lorremex.Converters;
using prilalin.lorremex.Features.Network.User.ContentViews;
using prilalin.lorremex.Localizations;


namespace prilalin.lorremex.Features.Network.User.ContentViews;

public partial class RfidWallboxes : ContentView
{
    public RfidWallboxes()
    {
        // Builds the XAML-declared controls; named elements stay null until this call runs.
        InitializeComponent();
    }
}
