/*
 * Declares the data the Recharges view accepts through bindings: a transaction collection and a
 * selected month, both backed by BindableProperty, plus plain size and layout values. When
 * MonthSelected changes, its static callback passes the change to an instance method on the same
 * view.
 */
using System.Collections;
using System.ComponentModel;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews;

public partial class Recharges : ContentView
{
    #region Bindable Properties

    /// <summary>
    /// Typed as the non-generic IEnumerable, so any collection can be bound.
    /// </summary>
    public static readonly BindableProperty TransactionsProperty = 
        BindableProperty.Create(nameof(Transactions),
            typeof(IEnumerable), typeof(Recharges),
            defaultValue: null,
            propertyChanged: OnTransactionsChanged);

    public static readonly BindableProperty MonthSelectedProperty =
        BindableProperty.Create(nameof(MonthSelected),
                                typeof(DateTime),
                                typeof(Recharges),
                                defaultValue: null,
                                propertyChanged: OnMonthSelectedChanged);

    #endregion

    #region Props

    public IEnumerable Transactions
    {
        get => (IEnumerable)GetValue(TransactionsProperty);
        set => SetValue(TransactionsProperty, value);
    }

    public DateTime MonthSelected
    {
        get => (DateTime)this.GetValue(MonthSelectedProperty);
        set => this.SetValue(MonthSelectedProperty, value);
    }

    /// <summary>
    /// Only this class can change ColumnsLayout, because its setter is private.
    /// </summary>
    public int ColumnsLayout { get; private set; }

    /// <summary>
    /// These sizes are plain properties, not bindable, so setting them raises no change
    /// notification.
    /// </summary>
    public double HeightRequestSmartTariffDetail { get; set; }
    public double WidthRequestSmartTariffDetail { get; set; }

    public double HeightRequestShowHideDetail { get; set; }
    public double WidthRequestShowHideDetail { get; set; }

    #endregion

    public Recharges()
    {
        InitializeComponent();
        // Runs after InitializeComponent, so the XAML tree exists before Transactions first holds
        // an empty list.
        Transactions = new List<SelectableChargesTransactionDto>();
    }

    #region Logic

    private static void OnTransactionsChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    private static void OnMonthSelectedChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // Casts the static callback's sender to reach the view's instance handler.
        var recharges = (Recharges)bindable;
        recharges.OnMonthSelectedChanged();
    }

    private void OnMonthSelectedChanged()
    {
    }

    #endregion
}
