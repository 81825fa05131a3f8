/*
 * Page whose markup binds to the view model passed to its constructor.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Wallbox;

public partial class DownloadOtaPage : BasePage
{
    /// <inheritdoc />
    public DownloadOtaPage(DownloadOtaPageViewModel vm)
    {
        // Set before InitializeComponent, so bindings created by the markup already have a source.
        BindingContext = vm;
        InitializeComponent();
    }
}
