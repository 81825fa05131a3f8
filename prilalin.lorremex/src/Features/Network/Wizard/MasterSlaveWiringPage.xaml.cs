/*
 * Code-behind for the wiring page; it sets the injected view model as BindingContext before
 * building the XAML.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Network.Wizard;

public partial class MasterSlaveWiringPage : BasePage
{
    public MasterSlaveWiringPage(MasterSlaveWiringViewModel vm)
    {
        BindingContext = vm;
        InitializeComponent();
    }
}
