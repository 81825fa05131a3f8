/*
 * Page whose XAML bindings resolve against the view model passed to its constructor.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Network.Configurations;

public partial class SwitchMonoPhaseThreePhasePage : BasePage
{
    public SwitchMonoPhaseThreePhasePage(SwitchMonoPhaseThreePhaseViewModel vm)
    {
        // Set before InitializeComponent, so bindings see the view model when the XAML elements
        // are built.
        BindingContext = vm;
        InitializeComponent();
    }
}
