/*
 * Defines a content view whose constructor only builds its markup-declared layout.
 */
namespace prilalin.lorremex.Features.User.ContentViews;

public partial class Vehicle : ContentView
{
    public Vehicle()
    {
        InitializeComponent();
    }
}
