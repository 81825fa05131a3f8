namespace prilalin.lorremex.Features.Wallbox.Wizard;

using prilalin.lorremex.Components;

/// <summary>
/// Represents a page responsible for displaying the connection wizard for wallbox devices.
/// </summary>
public partial class ConnectionPage : BasePage
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectionPage"/> class.
    /// </summary>
    /// <param name="vm">The view model associated with this page.</param>
    public ConnectionPage(ConnectionPageViewModel vm)
    {
        // Set before InitializeComponent so the compiled bindings resolve against the view model
        // on first load, rather than against a null context that is replaced afterwards.
        this.BindingContext = vm;
        // Returning true from OnBackButtonPressed swallows the hardware back press, so the wizard
        // leaves only through the Retry and Cancel commands.
        this.InitializeComponent();
    }

    /// <summary>
    /// Handles the back button press event.
    /// </summary>
    /// <returns>A boolean indicating whether the back button press event was handled.</returns>
    protected override bool OnBackButtonPressed() => true;
}
