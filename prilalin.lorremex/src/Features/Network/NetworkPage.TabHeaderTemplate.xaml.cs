/*
 * Creates a new TabItemView per call as a tab header, binding its Name and IsSelected to the
 * same-named members of the item it shows.
 */
namespace prilalin.lorremex.Features.Network;

public partial class NetworkPage : global::prilalin.lorremex.Components.BasePage
{
	private object LoadDataTemplate()
	{
		var tabItemView1 = new global::prilalin.lorremex.Components.FieldSet.TabItemView();
		// nameof only supplies the path strings; they resolve against the view's later binding
		// context.
		tabItemView1.SetBinding(global::prilalin.lorremex.Components.FieldSet.TabItemView.NameProperty, nameof(global::prilalin.lorremex.Features.Network.NetworkTabsDto.Name));
		tabItemView1.SetBinding(global::prilalin.lorremex.Components.FieldSet.TabItemView.IsSelectedProperty, nameof(global::prilalin.lorremex.Features.Network.NetworkTabsDto.IsSelected));
		return tabItemView1;
	}
}
