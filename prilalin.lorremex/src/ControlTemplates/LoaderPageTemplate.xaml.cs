/*
 * Code-behind for a resource-dictionary template whose tap handler sends the tapped view's view
 * model back through its own navigation.
 */
using prilalin.lorremex.Converters;
using prilalin.lorremex.Localizations;

namespace prilalin.lorremex.ControlTemplates;

public partial class LoaderPageTemplate : ResourceDictionary
{
    public LoaderPageTemplate()
    {
        InitializeComponent();
    }

    private async void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // The casts require the sender to be a View whose BindingContext is a BaseViewModel; any
        // other type throws.
        await ((BaseViewModel)((View)sender).BindingContext).NavigateBack();
    }
}
