/*
 * Wraps a charges list, a selection and two display strings as bindable properties, and mirrors
 * the item and selection collections into the named ChargesList control. Each collection change
 * also sets a derived flag. A new ItemsSource sets NoFoundData, and a change to NoFoundData passes
 * the flag to ShowLayout together with ChargesDataLayout. A new ItemsSelected sets
 * OneOrMoreTransactionsAreSelected. The callbacks run only when a property gets a different value,
 * so adding items to or removing items from an existing collection does not update the flags.
 */
using prilalin.lorremex.ApplicationHandler;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Entities;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.Common;
using prilalin.lorremex.Features.Network.Views;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Resources.Values;
using DevExpress.Maui.Core;
using DevExpress.Maui.Editors;
using DevExpress.Maui.Scheduler;
using System.Collections.ObjectModel;

namespace prilalin.lorremex.Features.Network.ContentViews;

public partial class Recharges : ContentView
{
    #region Data Binding

    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
        propertyName: "ItemsSource",
        returnType: typeof(ObservableCollection<SelectableChargesTransactionDto>),
        declaringType: typeof(InvoicesReport),
        defaultValue: default(ObservableCollection<SelectableChargesTransactionDto>),
        propertyChanged: OnItemsSourceChanged,
        defaultBindingMode: BindingMode.OneWay);


    public ObservableCollection<SelectableChargesTransactionDto> ItemsSource
    {
        get { return (ObservableCollection<SelectableChargesTransactionDto>) GetValue(ItemsSourceProperty); }
        set { SetValue(ItemsSourceProperty, value); }
    }
    /// <summary>
    /// Hands the new collection to ChargesList and flags emptiness. For example, an empty
    /// collection gives Count 0, so NoFoundData becomes true. A null collection makes Count null,
    /// the comparison yields false, and NoFoundData becomes false.
    /// </summary>
    private static void OnItemsSourceChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is Recharges contentView)
        {
            contentView.ChargesList.ItemsSource = (ObservableCollection<SelectableChargesTransactionDto>) newValue;

            contentView.NoFoundData = ((ObservableCollection<SelectableChargesTransactionDto>)newValue)?.Count <= 0;
        }
    }


    public static readonly BindableProperty ItemsSelectedProperty = BindableProperty.Create(
    propertyName: "ItemsSelected",
    returnType: typeof(IList<SelectableChargesTransactionDto>),
    declaringType: typeof(InvoicesReport),
    defaultValue: default(ObservableCollection<SelectableChargesTransactionDto>),
    propertyChanged: OnItemsSelectedChanged,
    defaultBindingMode: BindingMode.OneWay);


    public IList<SelectableChargesTransactionDto> ItemsSelected
    {
        get { return (IList<SelectableChargesTransactionDto>)GetValue(ItemsSelectedProperty); }
        set { SetValue(ItemsSelectedProperty, value); }
    }
    /// <summary>
    /// Mirrors the selection into ChargesList and recomputes OneOrMoreTransactionsAreSelected. For
    /// example, two selected items give Count 2, so the flag is true. A null or empty list gives
    /// false.
    /// </summary>
    private static void OnItemsSelectedChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is Recharges contentView)
        {
            contentView.ChargesList.ItemsSelected = (IList<SelectableChargesTransactionDto>)newValue;
            contentView.OneOrMoreTransactionsAreSelected = ((IList<SelectableChargesTransactionDto>)newValue)?.Count > 0;
        }
    }

    public static readonly BindableProperty ItemNameProperty = BindableProperty.Create(
        propertyName: "ItemName",
        returnType: typeof(string),
        declaringType: typeof(InvoicesReport),
        defaultValue: default(string),
        propertyChanged: OnItemNameChanged,
        defaultBindingMode: BindingMode.OneWay);

  
    public string ItemName
    {
        get { return (string) GetValue(ItemNameProperty); }
        set { SetValue(ItemNameProperty, value); }
    }
    private static void OnItemNameChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        //Currently unused
    }

    public static readonly BindableProperty ItemsNameProperty = BindableProperty.Create(
       propertyName: "ItemsName",
       returnType: typeof(string),
       declaringType: typeof(InvoicesReport),
       defaultValue: default(string),
       propertyChanged: OnItemsNameChanged,
       defaultBindingMode: BindingMode.OneWay);


    public string ItemsName
    {
        get { return (string)GetValue(ItemsNameProperty); }
        set { SetValue(ItemsNameProperty, value); }
    }
    private static void OnItemsNameChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        //Currently unused
    }


    #endregion Data Binding

    #region Bindable Properties

    /// <summary>
    /// Set by OnItemsSourceChanged rather than by callers. Because the default is false, the change
    /// callback first runs when the flag turns true.
    /// </summary>
    public static readonly BindableProperty NoFoundDataProperty = BindableProperty.Create(
        propertyName: "NoFoundData",
        returnType: typeof(bool),
        declaringType: typeof(InvoicesReport),
        defaultValue: default(bool),
        propertyChanged: OnNoFoundDataChanged,
        defaultBindingMode: BindingMode.OneWay);
    public bool NoFoundData
    {
        get { return (bool)GetValue(NoFoundDataProperty); }
        set { SetValue(NoFoundDataProperty, value); }
    }
    /// <summary>
    /// Runs only when the value actually changes, so setting the same flag twice calls ShowLayout
    /// once.
    /// </summary>
    private static void OnNoFoundDataChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is Recharges contentView)
            contentView.ShowLayout(contentView.ChargesDataLayout, (bool)newValue);
    }

    /// <summary>
    /// Derived in OnItemsSelectedChanged from the selection count, so it changes only when a
    /// different selection list is assigned.
    /// </summary>
    public static readonly BindableProperty OneOrMoreTransactionsAreSelectedProperty = BindableProperty.Create(
       propertyName: "OneOrMoreTransactionsAreSelected",
       returnType: typeof(bool),
       declaringType: typeof(InvoicesReport),
       defaultValue: default(bool),
       propertyChanged: OnOneOrMoreTransactionsAreSelectedChanged,
       defaultBindingMode: BindingMode.OneWay);


    public bool OneOrMoreTransactionsAreSelected
    {
        get { return (bool)GetValue(OneOrMoreTransactionsAreSelectedProperty); }
        set { SetValue(OneOrMoreTransactionsAreSelectedProperty, value); }
    }
    private static void OnOneOrMoreTransactionsAreSelectedChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        //Currently unused
    }
    #endregion Bindable Properties

    /// <summary>
    /// InitializeComponent builds the XAML elements ChargesList and ChargesDataLayout, which the
    /// property callbacks use directly.
    /// </summary>
    public Recharges()
    {
        InitializeComponent();
    }
    #region Event Handles Methods
    private void ChargesUpdateDataFailedRaised(object sender, EventArgs e)
    {

    }
    private void ChargesUpdateDataRaised(object sender, EventArgs e)
    {

    }
    #endregion

}
