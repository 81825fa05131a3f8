/*
 * Sets the injected WifiCredentialsViewModel as the binding context, then builds the page's XAML
 * content.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Wallbox;

public partial class WifiCredentialsPage : BasePage
{
    public WifiCredentialsPage(WifiCredentialsViewModel vm)
    {
        BindingContext = vm;
        InitializeComponent();
    }
}
