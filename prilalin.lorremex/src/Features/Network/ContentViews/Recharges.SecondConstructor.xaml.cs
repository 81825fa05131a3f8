/*
 * Builds the Recharges content view from its XAML, which is compiled at build time.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;

namespace prilalin.lorremex.Features.Network.ContentViews;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class Recharges : ContentView
{
		public Recharges()
		{
				// Creates the XAML-declared controls; any code touching them must run after this
				// call.
				InitializeComponent();
		}
}
