/*
 * Gives its view model a back-reference to this popup and binds it before building the XAML.
 */
namespace prilalin.lorremex.Features.Wallbox.Details;

public partial class ChangeWallboxNamePopup
{
    public ChangeWallboxNamePopup(ChangeWallboxNameViewModel vm)
    {
        vm.Popup = this;
        BindingContext = vm;
        InitializeComponent();
    }
}
