/*
 * Popup view bound to a view model that keeps a reference back to it.
 */
using CommunityToolkit.Mvvm.Input;

namespace prilalin.lorremex.Components.Content;

public partial class GenericEditPopup : BasePopup
{
	public GenericEditPopup(GenericEditPopupViewModel vm)
	{
		// Gives the view model this popup before binding and loading the layout.
		vm.Popup = this;
		BindingContext = vm;
		InitializeComponent();
	}
}
