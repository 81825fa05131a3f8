/*
 * MAUI content view whose layout is built from its XAML markup.
 */
using Microsoft.Maui.Controls;

namespace prilalin.lorremex.Features.Network.User.ContentViews;

public partial class RfidDetails : ContentView
{
	public RfidDetails()
	{
		// Builds the XAML-declared layout; named elements exist only after this.
		InitializeComponent();
	}
}
