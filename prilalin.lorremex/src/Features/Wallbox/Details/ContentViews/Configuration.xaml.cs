/*
 * Code-behind for a XAML view; its constructor just loads the markup.
 */
namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews;

public partial class Configuration
{
    public Configuration()
    {
        InitializeComponent();
    }
}
