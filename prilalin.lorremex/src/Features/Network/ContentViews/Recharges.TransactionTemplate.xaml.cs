/*
 * Builds the view for one row of the transactions list: a single WBInfoBox inside a
 * CollectionViewHeaderFooterStackLayout. Most box properties bind to members of the row item's
 * Transaction, several through converters fetched by key from the application resources. Selection
 * mode and the tap command come instead from the nearest ancestor whose binding context is a
 * NetworkViewModel.
 */
using prilalin.lorremex.Components;
using prilalin.lorremex.Components.Content;
using Microsoft.Maui.Controls.Xaml;
namespace prilalin.lorremex.Features.Network.ContentViews;

[XamlFilePathAttribute("Features/Network/ContentViews/Recharges.xaml")]
public partial class Recharges : ContentView
{
	/// <summary>
	/// Item template of the transactions list (InitializeComponent in Recharges.Layout).
	/// </summary>
	private object CreateTransactionTemplate() => new RechargeItemTemplate().LoadDataTemplate();

	private sealed partial class RechargeItemTemplate
	{
		/// <summary>
		/// Each call builds a new box and layout, so rows never share view instances.
		/// </summary>
		internal object LoadDataTemplate()
		{
			var infoBox = new WBInfoBox();
			var layout = new CollectionViewHeaderFooterStackLayout();
			infoBox.Margin = new Thickness(5d);
			infoBox.SetBinding(WBInfoBox.AuthenticationStatusProperty, new Binding("Transaction", converter: GetConverter("AuthenticationTypeStringConverter")));
			infoBox.SetBinding(WBInfoBox.CostProperty, new Binding("Transaction.CostToDisplay", converter: GetConverter("SmartTariffSessionToCostConverter")));
			infoBox.SetBinding(WBInfoBox.CostColorProperty, new Binding("Transaction.IsSmartTariffSessionCoherent", converter: GetConverter("SmartTariffSessionToCostColorConverter")));
			// The converter runs first, then "{0:d}" formats its result with the culture's short
			// date pattern.
			infoBox.SetBinding(WBInfoBox.DateProperty, new Binding("Transaction.StartDate", converter: GetConverter("DatetimePrilalinCultureConverter"), stringFormat: "{0:d}"));
			infoBox.SetBinding(WBInfoBox.ImgSrcProperty, new Binding("Transaction.SmartTariffSession", converter: GetConverter("SmartTariffSessionToIconConverter")));
			infoBox.SetBinding(WBInfoBox.IsSelectedProperty, new Binding("IsSelected"));
			// The source walks up the visual tree to the first element whose binding context is a
			// NetworkViewModel, so selection mode only resolves when the template sits under such
			// a view.
			infoBox.SetBinding(WBInfoBox.IsSelectionModeProperty, new Binding("IsSelectionMode", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NetworkViewModel))));
			infoBox.SetBinding(WBInfoBox.KWHProperty, new Binding("Transaction.TotEnergyInKwh"));
			infoBox.SetBinding(WBInfoBox.RfidSerialNumberProperty, new Binding("Transaction.RfidSerialNumber"));
			infoBox.SetBinding(WBInfoBox.RfidSerialNumberIsVisibleProperty, new Binding("Transaction", converter: GetConverter("IsSessionTypeRfidAnonymous")));
			infoBox.SetBinding(WBInfoBox.TapCommandProperty, new Binding("OpenDeliveryDetailsCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NetworkViewModel))));
			// "." passes the whole row item, not just its Transaction, to the tap command.
			infoBox.SetBinding(WBInfoBox.TapCommandParameterProperty, new Binding("."));
			// A start at 14:05 shows as "14:05", always in 24-hour form.
			infoBox.SetBinding(WBInfoBox.TimeProperty, new Binding("Transaction.StartDate", stringFormat: "{0:HH}:{0:mm}"));
			infoBox.SetBinding(WBInfoBox.WallboxNameProperty, new Binding("Transaction.EvseName"));
			infoBox.SetBinding(WBInfoBox.WallboxNameIsVisibleProperty, new Binding("Transaction.EvseInfoBoxEvseNameVisible"));
			infoBox.SetBinding(WBInfoBox.DurationProperty, new Binding("Transaction.Duration", converter: GetConverter("PrintTimeSpanInHoursMinutesConverter")));
			layout.Children.Add(infoBox);
			return layout;
		}

		private static IValueConverter GetConverter(string key)
		{
			var resources = Application.Current?.Resources;
			// Yields null when there is no current application or the key is missing, leaving the
			// binding unconverted; a resource under the key that is not an IValueConverter makes
			// the cast throw.
			return resources is not null && resources.TryGetValue(key, out var value) ? (IValueConverter)value : null;
		}
	}
}
