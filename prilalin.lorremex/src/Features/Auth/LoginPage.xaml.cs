/*
 * Login screen page whose markup bindings resolve against the view model passed to its
 * constructor.
 */
using System.Diagnostics.CodeAnalysis;
using prilalin.lorremex.Components;
namespace prilalin.lorremex.Features.Auth;

public partial class LoginPage : BasePage
{

    public LoginPage(LoginViewModel vm)
    {
        // Assigned before InitializeComponent, so bindings have the view model from the moment
        // they are created.
        BindingContext = vm;
        InitializeComponent();
    }
}
