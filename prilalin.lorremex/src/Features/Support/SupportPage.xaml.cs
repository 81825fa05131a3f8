/*
 * Loads this page's XAML and binds it to the view model passed into its constructor.
 */
using prilalin.lorremex.Components;
using prilalin.lorremex.Features.Support;
using Microsoft.Maui.Controls;

namespace prilalin.lorremex.Features.Support
{
    public partial class SupportPage : BasePage
    {
        public SupportPage(SupportViewModel vm)
        {
            // Set before the XAML loads, so its bindings find the view model as soon as they are
            // created.
            BindingContext = vm;
            InitializeComponent();
        }
    }
}
