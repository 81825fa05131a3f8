/*
 * Shows the charging programming screen, with the view model passed to its constructor as the
 * XAML's binding context.
 */
using prilalin.lorremex.Components;
using prilalin.lorremex.Features.Network.Configurations;

namespace prilalin.lorremex.Features.Network.Configurations;

public partial class ChargingProgrammingPage : BasePage
{
	public ChargingProgrammingPage(ChargingProgrammingViewModel vm)
	{
		// Set before InitializeComponent so bindings in the XAML pick up this view model when they
		// are created.
		BindingContext = vm;
		InitializeComponent();
	}
}
