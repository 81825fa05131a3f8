/*
 * Page that takes its view model through the constructor and binds to it before loading its XAML
 * layout.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Wallbox.Wizard;

public partial class ChooseNetworkLayout : BasePage
{
	public ChooseNetworkLayout(ChooseNetworkLayoutViewModel vm)
    {
        BindingContext = vm;
        
		InitializeComponent();
    }
}
