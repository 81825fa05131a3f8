/*
 * Builds, in code, the template for each recharge item: a WBInfoBox whose properties are bound to
 * the item's Transaction data, mostly through value converters, and wrapped in a stack layout.
 * Converters are looked up by key, first in this view's resources and then in the application's,
 * and a key found in neither throws while the template is being built.
 */
using prilalin.lorremex.Components;
using prilalin.lorremex.Components.Content;

namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews;

[global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("Features/Wallbox/Details/ContentViews/Recharges.xaml")]
public partial class Recharges : global::Microsoft.Maui.Controls.ContentView
{
    /// <summary>
    /// Builds a new element tree on each call, so no item shares controls with another. Bindings
    /// without a source resolve against each item's binding context, which is expected to expose
    /// Transaction and IsSelected.
    /// </summary>
    private object LoadRechargeItemTemplate()
    {
        var infoBox = new WBInfoBox
        {
            Margin = new Thickness(5d)
        };

        // Binding to the whole Transaction rather than one property hands the converter the
        // complete object.
        infoBox.SetBinding(WBInfoBox.AuthenticationStatusProperty,
            new Binding("Transaction", converter: FindConverter("AuthenticationTypeStringConverter")));
        infoBox.SetBinding(WBInfoBox.CostProperty,
            new Binding("Transaction.CostToDisplay", converter: FindConverter("SmartTariffSessionToCostConverter")));
        infoBox.SetBinding(WBInfoBox.CostColorProperty,
            new Binding("Transaction.IsSmartTariffSessionCoherent", converter: FindConverter("SmartTariffSessionToCostColorConverter")));
        infoBox.SetBinding(WBInfoBox.DateProperty,
            new Binding("Transaction.StartDate", converter: FindConverter("DatetimePrilalinCultureConverter"), stringFormat: "{0:d}"));
        infoBox.SetBinding(WBInfoBox.ImgSrcProperty,
            new Binding("Transaction.SmartTariffSession", converter: FindConverter("SmartTariffSessionToIconConverter")));
        infoBox.SetBinding(WBInfoBox.IsSelectedProperty, new Binding("IsSelected"));
        // The source is the nearest ancestor whose BindingContext is a RechargesViewModel, not the
        // item, so selection mode is shared by every item.
        infoBox.SetBinding(WBInfoBox.IsSelectionModeProperty,
            new Binding("IsSelectionMode", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(RechargesViewModel))));
        infoBox.SetBinding(WBInfoBox.KWHProperty, new Binding("Transaction.TotEnergyInKwh"));
        infoBox.SetBinding(WBInfoBox.RfidSerialNumberProperty, new Binding("Transaction.RfidSerialNumber"));
        infoBox.SetBinding(WBInfoBox.RfidSerialNumberIsVisibleProperty,
            new Binding("Transaction", converter: FindConverter("IsSessionTypeRfidAnonymous")));
        infoBox.SetBinding(WBInfoBox.TapCommandProperty,
            new Binding("OpenDeliveryDetailsCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(RechargesViewModel))));
        // "." passes the item itself to the command, so the tap handler knows which recharge was
        // tapped.
        infoBox.SetBinding(WBInfoBox.TapCommandParameterProperty, new Binding("."));
        // Formats as two-digit 24-hour time, for example 14:05.
        infoBox.SetBinding(WBInfoBox.TimeProperty,
            new Binding("Transaction.StartDate", stringFormat: "{0:HH}:{0:mm}"));
        infoBox.SetBinding(WBInfoBox.WallboxNameProperty, new Binding("Transaction.EvseName"));
        infoBox.SetBinding(WBInfoBox.WallboxNameIsVisibleProperty, new Binding("Transaction.EvseInfoBoxEvseNameVisible"));
        infoBox.SetBinding(WBInfoBox.DurationProperty,
            new Binding("Transaction.Duration", converter: FindConverter("PrintTimeSpanInHoursMinutesConverter")));

        var layout = new CollectionViewHeaderFooterStackLayout();
        layout.Children.Add(infoBox);
        return layout;
    }

    /// <summary>
    /// A resource found under the key but not of type IValueConverter makes the cast throw
    /// InvalidCastException.
    /// </summary>
    private IValueConverter FindConverter(string key)
    {
        if (Resources != null && Resources.TryGetValue(key, out var value))
            return (IValueConverter)value;

        if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            return (IValueConverter)value;

        throw new KeyNotFoundException($"StaticResource not found for key {key}");
    }
}
