/*
 * Update screen page, bound to its view model and wired to that model's load handler.
 */
using prilalin.lorremex.Features.Home;

namespace prilalin.lorremex;

public partial class UpdateAppView : ContentPage, IQueryAttributable
{
    public UpdateAppView(UpdateAppVersionViewModel viewModel)
    {
        this.BindingContext = viewModel;
        Loaded += viewModel.OnLoaded;
        InitializeComponent();
        // Set once, after InitializeComponent creates the label, so later changes to the message
        // are not shown.
        capMessage.Text = viewModel.CapabilityMessage;
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
    }
}
