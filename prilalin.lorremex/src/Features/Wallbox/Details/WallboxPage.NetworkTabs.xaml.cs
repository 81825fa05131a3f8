using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Wallbox.Details;

public partial class WallboxPage : BasePage
{

	public WallboxPage(WallboxPageViewModel viewModel)
    {
		this.InitializeComponent();
#if MIBENIA
        BackgroundImageSource = "mauidefault_aspect_background.png";
#endif
        BindingContext = viewModel;

		viewModel.Tabs.CollectionChanged += (sender, e) =>
		{
			// Hier wird die Sichtbarkeit der neuen TabItems aktualisiert
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
			{
				foreach (WallboxTabsDto newItem in e.NewItems)
				{
					if (newItem.EnumValue == WallboxTabsDto.EnumWallboxTabs.TabNetworkView)
					{
						var tabItem = new TabItem
						{
							Icon = newItem.Icon,
							Title = newItem.Title
						};
						tabItem.SetBinding(TabItem.IsVisibleProperty, new Microsoft.Maui.Controls.Binding(nameof(newItem.IsTabVisible), source: newItem));

						WBTab.Children.Add(tabItem);
					}
				}
			}
		};


		//Anzeige des Names im Header
		lbName.Text = viewModel.WallboxDto.WallboxAttribute.WallboxName;

		//Auswahl der Netwzerke. Anzeige im Header
		viewModel.NetworkDto.NetworkAttributeDto.PropertyChanged += (sender, e) =>
		{
			lbName.Text = sender switch
			{
				NetworkAttributeDto dto when e.PropertyName == nameof(NetworkAttributeDto.DisplayName) =>
					viewModel.NetworkDto.NetworkAttributeDto.DisplayName,
				_ => lbName.Text
			};
		};
	}

}
