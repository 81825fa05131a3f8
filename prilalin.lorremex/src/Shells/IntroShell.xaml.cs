/*
 * A Shell built entirely from its XAML through InitializeComponent, with no code of its own.
 */
namespace prilalin.lorremex.Shells;

public partial class IntroShell : Shell
{
    public IntroShell()
    {
        InitializeComponent();
    }
}
