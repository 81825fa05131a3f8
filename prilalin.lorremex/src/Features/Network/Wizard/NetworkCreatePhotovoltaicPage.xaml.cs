/*
 * Shows an XAML page whose bindings read from the injected view model.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Network.Wizard;


public partial class NetworkCreatePhotovoltaicPage : BasePage
{

	public NetworkCreatePhotovoltaicPage(NetworkCreatePhotovoltaicViewModel vm)
	{
        // Set before InitializeComponent, so the XAML's bindings resolve against it immediately.
        BindingContext = vm;
        InitializeComponent();
    }
}
