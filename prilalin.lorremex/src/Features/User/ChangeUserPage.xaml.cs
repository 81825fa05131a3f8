/*
 * Page that takes its view model through the constructor and binds to it before loading its XAML.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.User;

public partial class ChangeUserPage : BasePage
{
    public ChangeUserPage(ChangeUserViewModel vm)
    {
        // This is assigned first, so bindings created by InitializeComponent already see vm.
        this.BindingContext = vm;
        this.InitializeComponent();
    }
}
