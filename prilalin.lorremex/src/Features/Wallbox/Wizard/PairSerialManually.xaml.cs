using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Wallbox.Wizard;

public partial class PairSerialManually : BasePage
{
    public PairSerialManually(PairSerialManuallyViewModel vm)
    {
        // Set before InitializeComponent so the bindings resolve against the view model at once.
        BindingContext = vm;

        InitializeComponent();
    }
}
