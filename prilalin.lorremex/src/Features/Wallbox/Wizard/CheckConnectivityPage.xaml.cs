/*
 * Hosts the connectivity-check wizard page and binds it to its injected view model.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Wallbox.Wizard;

public partial class CheckConnectivityPage : BasePage
{
    public CheckConnectivityPage(CheckConnectivityViewModel viewModel)
    {
        InitializeComponent();
        this.BindingContext = viewModel;
    }
}
