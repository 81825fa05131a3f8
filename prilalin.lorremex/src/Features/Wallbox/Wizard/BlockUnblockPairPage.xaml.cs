/*
 * Page that assigns its injected view model as binding context before loading its XAML.
 */
namespace prilalin.lorremex.Features.Wallbox.Wizard;

public partial class BlockUnblockPairPage : Components.BasePage
{
    public BlockUnblockPairPage(BlockUnblockPairViewModel vm)
    {
        BindingContext = vm;

        InitializeComponent();
    }
}
