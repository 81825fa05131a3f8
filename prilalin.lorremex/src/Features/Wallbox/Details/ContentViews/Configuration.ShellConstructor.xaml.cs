/*
 * Builds the configuration view and binds it once, at construction, to the configuration view
 * model held by the current shell.
 */
using prilalin.lorremex.Features.Wallbox.Details.ContentViews.ConfigurationViewModels;

namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews;

public partial class Configuration : ContentView
{
    public Configuration()
    {
        InitializeComponent();
        // Setze BindingContext einmalig im Konstruktor:
        if (Shell.Current?.BindingContext is ConfigurationViewModel vm)
        {
            // Skipped when there is no current shell or its context is another type, so the view
            // keeps any inherited context.
            BindingContext = vm;
        }
    }
}
