/*
 * Code-behind for a MAUI content view whose layout is declared in XAML.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace prilalin.lorremex.Features.User.ContentViews;

[XamlFilePath("Features/User/ContentViews/Recharges.xaml")]
public partial class Recharges : ContentView
{
    public Recharges()
    {
        // Builds the view's child elements from the paired XAML markup.
        InitializeComponent();
    }
}
