/*
 * Creates a tab item view whose name and selected state are bound to the WallboxTabsDto set as its
 * binding context.
 */
namespace prilalin.lorremex.Features.Wallbox.Details;

using Components;
using Components.FieldSet;
using Microsoft.Maui.Controls;

public partial class WallboxPage : BasePage
{
    private static object LoadDataTemplate()
    {
        var tabItemView = new TabItemView();
        // The binding paths come from nameof, so renaming these DTO properties keeps the bindings
        // in step.
        tabItemView.SetBinding(TabItemView.NameProperty, new Binding(nameof(WallboxTabsDto.Name)));
        tabItemView.SetBinding(TabItemView.IsSelectedProperty, new Binding(nameof(WallboxTabsDto.IsSelected)));
        return tabItemView;
    }
}
