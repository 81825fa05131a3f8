/*
 * Builds the item view for the recharge transactions list. Each item is a stack layout holding one
 * info box. Most of the box's properties bind to the item's Transaction fields, many through
 * converters fetched with GetResource. Selection mode and the tap command come from the enclosing
 * UserViewModel instead.
 */
using prilalin.lorremex.Components.Content;
using prilalin.lorremex.Converters;

namespace prilalin.lorremex.Features.User.ContentViews;

public partial class Recharges : ContentView
{
	/// <summary>
	/// Item template of the transactions list built in Recharges.Layout. The factory runs once per item,
	/// so every entry gets its own layout and info box.
	/// </summary>
	private object LoadDataTemplate()
	{
		var customStackLayout = new CollectionViewHeaderFooterStackLayout();

		var wbInfoBox = new Components.WBInfoBox()
		{
			Margin = 5
		};

		// The binding path is the whole Transaction object rather than one of its properties, so
		// the converter receives the full transaction.
		wbInfoBox.SetBinding(Components.WBInfoBox.AuthenticationStatusProperty, new Binding("Transaction", converter: GetResource<IValueConverter>(nameof(AuthenticationTypeStringConverter))));
		wbInfoBox.SetBinding(Components.WBInfoBox.CostProperty, new Binding("Transaction.CostToDisplay", converter: GetResource<IValueConverter>(nameof(SmartTariffSessionToCostConverter))));
		wbInfoBox.SetBinding(Components.WBInfoBox.CostColorProperty, new Binding("Transaction.IsSmartTariffSessionCoherent", converter: GetResource<IValueConverter>(nameof(SmartTariffSessionToCostColorConverter))));
		// The converter runs first, and the "{0:d}" short-date format is then applied to its
		// result.
		wbInfoBox.SetBinding(Components.WBInfoBox.DateProperty, new Binding("Transaction.StartDate", converter: GetResource<IValueConverter>("DatetimePrilalinCultureConverter"), stringFormat: "{0:d}"));
		wbInfoBox.SetBinding(Components.WBInfoBox.ImgSrcProperty, new Binding("Transaction.SmartTariffSession", converter: GetResource<IValueConverter>(nameof(SmartTariffSessionToIconConverter))));
		wbInfoBox.SetBinding(Components.WBInfoBox.IsSelectedProperty, new Binding("IsSelected"));
		// FindAncestorBindingContext walks up the visual tree to the first ancestor whose
		// BindingContext is a UserViewModel. This lets the per-item box read page-level state
		// rather than item state.
		wbInfoBox.SetBinding(Components.WBInfoBox.IsSelectionModeProperty, new Binding("IsSelectionMode", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(UserViewModel))));
		wbInfoBox.SetBinding(Components.WBInfoBox.KWHProperty, new Binding("Transaction.TotEnergyInKwh"));
		wbInfoBox.SetBinding(Components.WBInfoBox.RfidSerialNumberProperty, new Binding("Transaction.RfidSerialNumber"));
		// As with the authentication status, the converter gets the whole transaction, so it can
		// decide visibility from the session type.
		wbInfoBox.SetBinding(Components.WBInfoBox.RfidSerialNumberIsVisibleProperty, new Binding("Transaction", converter: GetResource<IValueConverter>(nameof(IsSessionTypeRfidAnonymous))));
		wbInfoBox.SetBinding(Components.WBInfoBox.TapCommandProperty, new Binding("OpenDeliveryDetailsCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(UserViewModel))));
		// The "." path passes the list item itself as the command parameter, not only its
		// Transaction.
		wbInfoBox.SetBinding(Components.WBInfoBox.TapCommandParameterProperty, new Binding("."));
		// Two-digit 24-hour parts, so a 2:05 PM start shows as 14:05.
		wbInfoBox.SetBinding(Components.WBInfoBox.TimeProperty, new Binding("Transaction.StartDate", stringFormat: "{0:HH}:{0:mm}"));
		wbInfoBox.SetBinding(Components.WBInfoBox.WallboxNameProperty, new Binding("Transaction.EvseName"));
		wbInfoBox.SetBinding(Components.WBInfoBox.WallboxNameIsVisibleProperty, new Binding("Transaction.EvseInfoBoxEvseNameVisible"));
		wbInfoBox.SetBinding(Components.WBInfoBox.DurationProperty, new Binding("Transaction.Duration", converter: GetResource<IValueConverter>("PrintTimeSpanInHoursMinutesConverter")));

		customStackLayout.Children.Add(wbInfoBox);

		return customStackLayout;
	}
}
