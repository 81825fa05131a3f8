/*
 * Page that receives its view model through the constructor and binds it before building the XAML
 * controls.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Network.Configurations;

public partial class ChargingProgrammingSchedulesPage : BasePage
{
	public ChargingProgrammingSchedulesPage(ChargingProgrammingSchedulesViewModel vm)
	{
        // Set before InitializeComponent so bindings resolve against the view model as soon as
        // controls are created.
        BindingContext = vm;
		InitializeComponent();
    }
}
