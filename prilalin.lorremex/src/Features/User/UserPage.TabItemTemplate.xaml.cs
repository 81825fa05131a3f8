namespace prilalin.lorremex.Features.User;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

using prilalin.lorremex.Components;
using prilalin.lorremex.Components.FieldSet;
using Microsoft.Maui.Animations;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class UserPage : BasePage
{
	/// <summary>
	/// Starts with the first tab selected, so Tabs must hold at least one item or the constructor
	/// throws.
	/// </summary>
	public UserPage(UserViewModel viewModel)
	{
		// Set first: the title view assigned in InitializeComponent tells the view model about it.
		BindingContext = viewModel;
		InitializeComponent();
		// Runs after BindingContext is set, so the tab view bound to IsSelected can pick up the
		// change if the DTO raises change notification.
		viewModel.Tabs[0].IsSelected = true;
	}

	// Item template for the tab strip: one tab view per UserTabsDto.
	static DataTemplate CreateTabItemTemplate()
	{
		return new DataTemplate(() =>
		{
			var tabItem = new TabItemView();
			tabItem.SetBinding(TabItemView.NameProperty, new Binding(nameof(UserTabsDto.Name)));
			tabItem.SetBinding(TabItemView.IsSelectedProperty, new Binding(nameof(UserTabsDto.IsSelected)));
			return tabItem;
		});
	}
}
