/*
 * Configuration page whose XAML bindings use the view model passed to its constructor.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Wallbox.Block;

public partial class ConfigurationPage : BasePage
{
	public ConfigurationPage(ConfigurationPageViewModel vm)
	{
		// Assigned before InitializeComponent, so bindings already resolve against this view model
		// while the XAML loads.
		BindingContext = vm; 

		InitializeComponent();
	}
}
