using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Intro;

public partial class IntroPage : BasePage
{
    public IntroPage(IntroViewModel vm)
    {
        // Set before InitializeComponent so the compiled bindings resolve against the view model.
        BindingContext = vm;
        InitializeComponent();
    }
}
