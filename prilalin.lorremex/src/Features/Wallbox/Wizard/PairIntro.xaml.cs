/*
 * Sets the injected view model as BindingContext before InitializeComponent, so bindings find it
 * when the XAML is built.
 */
using prilalin.lorremex.Components;
using prilalin.lorremex.Localizations;

namespace prilalin.lorremex.Features.Wallbox.Wizard;

public partial class PairIntro : BasePage
{
    public PairIntro(PairIntroViewModel vm)
    {
        BindingContext = vm;

        InitializeComponent();
    }
}
