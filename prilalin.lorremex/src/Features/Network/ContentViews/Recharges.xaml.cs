/*
 * Code-behind for a XAML content view; its constructor only builds the markup-declared controls.
 */
namespace prilalin.lorremex.Features.Network.ContentViews;

public partial class Recharges : ContentView
{
    public Recharges()
    {
        InitializeComponent();
    }
}
