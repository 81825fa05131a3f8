/*
 * MAUI content view whose visual tree is defined in its paired XAML; the constructor shown only
 * builds that tree.
 */
using System.CodeDom.Compiler;
using Microsoft.Maui.Controls.Xaml;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Components.Content;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Features.Network.User;



using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace prilalin.lorremex.Features.Network.User.ContentViews;

public partial class NetworkMemberListContentView : global::Microsoft.Maui.Controls.ContentView
{
	public NetworkMemberListContentView()
	{
		// Builds the XAML-declared elements; named elements are null until this runs, so any
		// further setup belongs after it.
		InitializeComponent();
	}
}
