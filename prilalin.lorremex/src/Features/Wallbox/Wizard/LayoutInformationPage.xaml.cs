/*
 * Wizard page whose XAML bindings read from the view model passed to its constructor.
 */
using prilalin.lorremex.Features.Wallbox.Wizard;

namespace prilalin.lorremex.Features.Wallbox.Wizard
{
    public partial class LayoutInformationPage : Components.BasePage
    {
        public LayoutInformationPage(LayoutInformationViewModel vm)
        {
            // Set before InitializeComponent, so bindings resolve as elements load.
            BindingContext = vm;
            InitializeComponent();
        }
    }
}
