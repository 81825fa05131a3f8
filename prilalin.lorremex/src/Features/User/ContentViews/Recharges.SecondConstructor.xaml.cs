/*
 * Parameterless constructor for the Recharges content view that loads its XAML-declared layout.
 */
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Controls;
using prilalin.lorremex.Features.User.Pages;

namespace prilalin.lorremex.Features.User.ContentViews;

public partial class Recharges : ContentView
{
	public Recharges()
	{
		InitializeComponent();
	}
}
