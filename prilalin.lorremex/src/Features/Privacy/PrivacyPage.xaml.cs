/*
 * Code-behind that ties the page's web view to a busy flag: navigation start sets the view model's
 * IsBusy, navigation end clears it; both handlers expect BindingContext to stay a
 * PrivacyViewModel.
 */
using Microsoft.Maui.Controls;

namespace prilalin.lorremex.Features.Privacy;

public partial class PrivacyPage
{
    public PrivacyPage(PrivacyViewModel vm)
    {
        BindingContext = vm;
        InitializeComponent();
    }

    private void PrivacyWb_OnNavigated(object? sender, WebNavigatedEventArgs e)
    {
        ((PrivacyViewModel)BindingContext).IsBusy = false;
    }

    private void PrivacyWb_OnNavigating(object? sender, WebNavigatingEventArgs e)
    {
        ((PrivacyViewModel)BindingContext).IsBusy = true;
    }
}
