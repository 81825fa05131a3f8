// Stand-in for DevExpress.Maui.Charts.LineSeries (not served here): a named series with its X and Y axes and
// the adapter that supplies its points.
using Microsoft.Maui.Controls;

namespace DevExpress.Maui.Charts;

public class LineSeries : ChartElement
{
    public static readonly BindableProperty DisplayNameProperty =
        BindableProperty.Create(nameof(DisplayName), typeof(string), typeof(LineSeries));

    public static readonly BindableProperty DataProperty =
        BindableProperty.Create(nameof(Data), typeof(SeriesDataAdapter), typeof(LineSeries), propertyChanged: OnPartChanged);

    public static readonly BindableProperty AxisXProperty =
        BindableProperty.Create(nameof(AxisX), typeof(DateTimeAxisX), typeof(LineSeries), propertyChanged: OnPartChanged);

    public static readonly BindableProperty AxisYProperty =
        BindableProperty.Create(nameof(AxisY), typeof(NumericAxisY), typeof(LineSeries), propertyChanged: OnPartChanged);

    public string DisplayName
    {
        get => (string)GetValue(DisplayNameProperty);
        set => SetValue(DisplayNameProperty, value);
    }

    public SeriesDataAdapter Data
    {
        get => (SeriesDataAdapter)GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    public DateTimeAxisX AxisX
    {
        get => (DateTimeAxisX)GetValue(AxisXProperty);
        set => SetValue(AxisXProperty, value);
    }

    public NumericAxisY AxisY
    {
        get => (NumericAxisY)GetValue(AxisYProperty);
        set => SetValue(AxisYProperty, value);
    }
}
