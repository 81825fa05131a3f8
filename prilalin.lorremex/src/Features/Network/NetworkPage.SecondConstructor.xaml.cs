/*
 * Sets up the network page with a parameterless constructor that loads its XAML layout and then
 * hides the back button provided by the base page.
 */
using Microsoft.Maui.Controls.Xaml;
using prilalin.lorremex.Components.FieldSet;
using prilalin.lorremex.Converters;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.Common;
using prilalin.lorremex.Features.Network.ContentViews;
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Network
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NetworkPage : BasePage
    {
        public NetworkPage()
        {
            // The XamlCompilation attribute on the class makes this build the layout from XAML
            // compiled ahead of time instead of parsing it at runtime.
            InitializeComponent();
            HideBackBtn();
        }
    }
}
