// Stand-in for DevExpress.Maui.Charts.ChartView (not served here): holds its series, their axes and data so
// that a host or a test can read what the chart would draw; nothing is drawn.
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;

namespace DevExpress.Maui.Charts;

/// <summary>
/// Passes the chart's BindingContext to every LineSeries: to each one added to Series, through the
/// CollectionChanged handler, and to all of them again whenever the chart's own BindingContext
/// changes.
/// </summary>
public enum AxisNavigationMode
{
    None,
    ScrollingAndZooming
}

[ContentProperty(nameof(Series))]
public class ChartView : View
{
    public static readonly BindableProperty AxisXNavigationModeProperty =
        BindableProperty.Create(nameof(AxisXNavigationMode), typeof(AxisNavigationMode), typeof(ChartView), AxisNavigationMode.None);

    public static readonly BindableProperty AxisYNavigationModeProperty =
        BindableProperty.Create(nameof(AxisYNavigationMode), typeof(AxisNavigationMode), typeof(ChartView), AxisNavigationMode.None);

    public static readonly BindableProperty ScrollIndicatorsEnabledProperty =
        BindableProperty.Create(nameof(ScrollIndicatorsEnabled), typeof(bool), typeof(ChartView), true);

    public ChartView()
    {
        var series = new ObservableCollection<LineSeries>();
        series.CollectionChanged += (_, e) =>
        {
            foreach (var added in e.NewItems?.OfType<LineSeries>() ?? [])
            {
                SetInheritedBindingContext(added, BindingContext);
            }
        };
        Series = series;
    }

    public IList<LineSeries> Series { get; }

    public AxisNavigationMode AxisXNavigationMode
    {
        get => (AxisNavigationMode)GetValue(AxisXNavigationModeProperty);
        set => SetValue(AxisXNavigationModeProperty, value);
    }

    public AxisNavigationMode AxisYNavigationMode
    {
        get => (AxisNavigationMode)GetValue(AxisYNavigationModeProperty);
        set => SetValue(AxisYNavigationModeProperty, value);
    }

    public bool ScrollIndicatorsEnabled
    {
        get => (bool)GetValue(ScrollIndicatorsEnabledProperty);
        set => SetValue(ScrollIndicatorsEnabledProperty, value);
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        foreach (var series in Series)
        {
            SetInheritedBindingContext(series, BindingContext);
        }
    }
}
