/*
 * Sets the injected MasterSlaveConfigPowerViewModel as the binding context before the page's XAML
 * content is built.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Wallbox.Wizard.MasterSlave;

public partial class MasterSlaveConfigPowerPage : BasePage
{
    public MasterSlaveConfigPowerPage(MasterSlaveConfigPowerViewModel vm)
    {
        BindingContext = vm;

        InitializeComponent();
    }
}
