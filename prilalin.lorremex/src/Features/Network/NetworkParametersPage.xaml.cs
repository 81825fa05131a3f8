/*
 * Page whose view model arrives through its constructor and becomes the binding context.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Network;

public partial class NetworkParametersPage : BasePage
{
	public NetworkParametersPage(NetworkParametersViewModel vm)
	{
		// The context is assigned before the XAML elements are created.
		BindingContext = vm;
		InitializeComponent();
	}
}
