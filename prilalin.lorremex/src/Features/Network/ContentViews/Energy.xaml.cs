/*
 * Code-behind for a XAML content view whose constructor only loads its markup.
 */
namespace prilalin.lorremex.Features.Network.ContentViews;

public partial class Energy : ContentView
{
    public Energy()
    {
        InitializeComponent();
    }
}
