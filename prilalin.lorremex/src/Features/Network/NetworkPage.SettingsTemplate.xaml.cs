/*
 * Builds the network page's settings view in code as a one-cell grid holding a Settings control.
 * The control takes its data from the nearest ancestor NetworkViewModel and fades based on
 * IsSettingsSelected.
 */
using prilalin.lorremex.Components;
using prilalin.lorremex.Converters;
using prilalin.lorremex.Features.Network.ContentViews;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using prilalin.lorremex.Features.Network;
namespace prilalin.lorremex.Features.Network;

public partial class NetworkPage : BasePage
{
	private Grid LoadSettingsTemplate()
	{
		var grid = new Grid
		{
			ColumnDefinitions = { new ColumnDefinition(GridLength.Star) },
			RowDefinitions = { new RowDefinition(GridLength.Star) }
		};

		var settings = new Settings();
		// This resolves to the nearest ancestor whose BindingContext is a NetworkViewModel, so
		// Settings shares the page's view model.
		settings.SetBinding(BindableObject.BindingContextProperty,
			new Binding(".", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NetworkViewModel))));

		var opacityParameter = new ConditionalConverterParameter
		{
			TrueValue = FindTemplateResource("opacityFull"),
			FalseValue = FindTemplateResource("opacity50")
		};
		// The IsSettingsSelected path is read from that shared view model, so true gives
		// opacityFull and false gives opacity50.
		settings.SetBinding(VisualElement.OpacityProperty,
			new Binding(nameof(NetworkViewModel.IsSettingsSelected),
				converter: (IValueConverter)FindTemplateResource("ConditionalConverter"),
				converterParameter: opacityParameter));

		grid.Children.Add(settings);
		return grid;
	}

	private object FindTemplateResource(string key)
	{
		// Page resources are checked before application ones, and null is returned when neither
		// has the key.
		if (Resources != null && Resources.TryGetValue(key, out var value))
			return value;

		if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
			return appValue;

		return null;
	}
}
