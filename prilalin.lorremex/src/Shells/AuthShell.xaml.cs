/*
 * A Shell whose items and routes come only from its XAML, which InitializeComponent loads.
 */
namespace prilalin.lorremex.Shells;

public partial class AuthShell : Shell
{
    public AuthShell()
    {
        InitializeComponent();
    }
}
