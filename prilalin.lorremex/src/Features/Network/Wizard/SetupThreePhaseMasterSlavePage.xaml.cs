/*
 * Page whose XAML binds to the injected view model.
 */
using prilalin.lorremex.Components;
using prilalin.lorremex.Converters;
using prilalin.lorremex.Localizations;

namespace prilalin.lorremex.Features.Network.Wizard;

public partial class SetupThreePhaseMasterSlavePage : BasePage
{
    public SetupThreePhaseMasterSlavePage(SetupThreePhaseMasterSlaveViewModel vm)
    {
        // The view model is assigned before InitializeComponent, so bindings created while the
        // XAML loads already find it.
        BindingContext = vm;
        
        InitializeComponent();
    }
}
