/*
 * Home page whose bindings resolve against the HomeViewModel given at construction.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Home;

public partial class HomePage : BasePage
{
    public HomePage(HomeViewModel vm)
    {
        BindingContext = vm;
        InitializeComponent();
    }
}
