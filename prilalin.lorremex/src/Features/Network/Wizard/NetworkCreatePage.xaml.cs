/*
 * A XAML-backed page that receives its view model through the constructor and uses it as the
 * binding context for its markup.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Shapes;

using prilalin.lorremex.Components;
using prilalin.lorremex.Localizations;

namespace prilalin.lorremex.Features.Network.Wizard;

public partial class NetworkCreatePage : BasePage
{
    public NetworkCreatePage(NetworkCreateViewModel vm)
	{
        // Set before InitializeComponent so XAML bindings resolve against this view model as the
        // elements are created.
        BindingContext = vm;

        InitializeComponent();
	}
}
