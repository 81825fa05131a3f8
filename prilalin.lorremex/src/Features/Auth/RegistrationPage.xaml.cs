/*
 * Registration page whose XAML binds to the view model passed to its constructor.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Auth;

public partial class RegistrationPage : BasePage
{
    public RegistrationPage(RegistrationViewModel vm)
    {
        // Set before InitializeComponent so bindings find the view model as the XAML loads.
        this.BindingContext = vm;
        InitializeComponent();
    }
}
