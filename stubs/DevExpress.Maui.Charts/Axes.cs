// Stand-in for DevExpress.Maui.Charts' axes (not served here): DateTimeAxisX, NumericAxisY, their ranges,
// titles and labels, with the settings the app's chart page gives them.
using Microsoft.Maui.Controls;

namespace DevExpress.Maui.Charts;

/// <summary>
/// Declares each axis part as a holder of bindable properties with fixed defaults. Setting Title,
/// Label, Range or ResolveOverlappingOptions registers the new part through
/// ChartElement.OnPartChanged, which hands the part the owner's BindingContext. The part also
/// receives any later BindingContext the owner gets, so bindings inside nested parts resolve
/// against the axis's context.
/// </summary>
public enum DateTimeMeasureUnit
{
    /// <summary>
    /// Hour is the only unit in this stub, while DevExpress's DateTimeMeasureUnit also has other
    /// units such as Day, Month and Year, so only Hour can be set here.
    /// </summary>
    Hour
}

public enum AutoRangeMode
{
    /// <summary>
    /// VisibleValues is the only mode in this stub, while DevExpress's AutoRangeMode also has
    /// AllValues.
    /// </summary>
    VisibleValues
}

public class AxisTitle : ChartElement
{
    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(AxisTitle));

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
}

public class AxisLabelResolveOverlappingOptions : ChartElement
{
    public static readonly BindableProperty AllowHideProperty =
        BindableProperty.Create(nameof(AllowHide), typeof(bool), typeof(AxisLabelResolveOverlappingOptions), false);

    public bool AllowHide
    {
        get => (bool)GetValue(AllowHideProperty);
        set => SetValue(AllowHideProperty, value);
    }
}

public class AxisLabel : ChartElement
{
    public static readonly BindableProperty TextFormatProperty =
        BindableProperty.Create(nameof(TextFormat), typeof(string), typeof(AxisLabel));

    public static readonly BindableProperty ResolveOverlappingOptionsProperty =
        BindableProperty.Create(nameof(ResolveOverlappingOptions), typeof(AxisLabelResolveOverlappingOptions), typeof(AxisLabel), propertyChanged: OnPartChanged);

    public string TextFormat
    {
        get => (string)GetValue(TextFormatProperty);
        set => SetValue(TextFormatProperty, value);
    }

    public AxisLabelResolveOverlappingOptions ResolveOverlappingOptions
    {
        get => (AxisLabelResolveOverlappingOptions)GetValue(ResolveOverlappingOptionsProperty);
        set => SetValue(ResolveOverlappingOptionsProperty, value);
    }
}

public class DateTimeRange : ChartElement
{
    public static readonly BindableProperty MinProperty =
        BindableProperty.Create(nameof(Min), typeof(DateTime), typeof(DateTimeRange), default(DateTime));

    public static readonly BindableProperty MaxProperty =
        BindableProperty.Create(nameof(Max), typeof(DateTime), typeof(DateTimeRange), default(DateTime));

    public static readonly BindableProperty VisualMinProperty =
        BindableProperty.Create(nameof(VisualMin), typeof(DateTime), typeof(DateTimeRange), default(DateTime));

    public static readonly BindableProperty VisualMaxProperty =
        BindableProperty.Create(nameof(VisualMax), typeof(DateTime), typeof(DateTimeRange), default(DateTime));

    public static readonly BindableProperty SideMarginProperty =
        BindableProperty.Create(nameof(SideMargin), typeof(double), typeof(DateTimeRange), 0.0);

    public DateTime Min
    {
        get => (DateTime)GetValue(MinProperty);
        set => SetValue(MinProperty, value);
    }

    public DateTime Max
    {
        get => (DateTime)GetValue(MaxProperty);
        set => SetValue(MaxProperty, value);
    }

    public DateTime VisualMin
    {
        get => (DateTime)GetValue(VisualMinProperty);
        set => SetValue(VisualMinProperty, value);
    }

    public DateTime VisualMax
    {
        get => (DateTime)GetValue(VisualMaxProperty);
        set => SetValue(VisualMaxProperty, value);
    }

    public double SideMargin
    {
        get => (double)GetValue(SideMarginProperty);
        set => SetValue(SideMarginProperty, value);
    }
}

public class NumericRange : ChartElement
{
    public static readonly BindableProperty MinProperty =
        BindableProperty.Create(nameof(Min), typeof(double), typeof(NumericRange), 0.0);

    public static readonly BindableProperty MaxProperty =
        BindableProperty.Create(nameof(Max), typeof(double), typeof(NumericRange), 0.0);

    public static readonly BindableProperty VisualMinProperty =
        BindableProperty.Create(nameof(VisualMin), typeof(double), typeof(NumericRange), 0.0);

    public static readonly BindableProperty VisualMaxProperty =
        BindableProperty.Create(nameof(VisualMax), typeof(double), typeof(NumericRange), 0.0);

    public double Min
    {
        get => (double)GetValue(MinProperty);
        set => SetValue(MinProperty, value);
    }

    public double Max
    {
        get => (double)GetValue(MaxProperty);
        set => SetValue(MaxProperty, value);
    }

    public double VisualMin
    {
        get => (double)GetValue(VisualMinProperty);
        set => SetValue(VisualMinProperty, value);
    }

    public double VisualMax
    {
        get => (double)GetValue(VisualMaxProperty);
        set => SetValue(VisualMaxProperty, value);
    }
}

public class DateTimeAxisX : ChartElement
{
    public static readonly BindableProperty EmptyRangesVisibleProperty =
        BindableProperty.Create(nameof(EmptyRangesVisible), typeof(bool), typeof(DateTimeAxisX), false);

    public static readonly BindableProperty GridAlignmentProperty =
        BindableProperty.Create(nameof(GridAlignment), typeof(DateTimeMeasureUnit), typeof(DateTimeAxisX), DateTimeMeasureUnit.Hour);

    public static readonly BindableProperty MeasureUnitProperty =
        BindableProperty.Create(nameof(MeasureUnit), typeof(DateTimeMeasureUnit), typeof(DateTimeAxisX), DateTimeMeasureUnit.Hour);

    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(AxisTitle), typeof(DateTimeAxisX), propertyChanged: OnPartChanged);

    public static readonly BindableProperty LabelProperty =
        BindableProperty.Create(nameof(Label), typeof(AxisLabel), typeof(DateTimeAxisX), propertyChanged: OnPartChanged);

    public static readonly BindableProperty RangeProperty =
        BindableProperty.Create(nameof(Range), typeof(DateTimeRange), typeof(DateTimeAxisX), propertyChanged: OnPartChanged);

    public bool EmptyRangesVisible
    {
        get => (bool)GetValue(EmptyRangesVisibleProperty);
        set => SetValue(EmptyRangesVisibleProperty, value);
    }

    public DateTimeMeasureUnit GridAlignment
    {
        get => (DateTimeMeasureUnit)GetValue(GridAlignmentProperty);
        set => SetValue(GridAlignmentProperty, value);
    }

    public DateTimeMeasureUnit MeasureUnit
    {
        get => (DateTimeMeasureUnit)GetValue(MeasureUnitProperty);
        set => SetValue(MeasureUnitProperty, value);
    }

    public AxisTitle Title
    {
        get => (AxisTitle)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public AxisLabel Label
    {
        get => (AxisLabel)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public DateTimeRange Range
    {
        get => (DateTimeRange)GetValue(RangeProperty);
        set => SetValue(RangeProperty, value);
    }
}

public class NumericAxisY : ChartElement
{
    public static readonly BindableProperty AlwaysShowZeroLevelProperty =
        BindableProperty.Create(nameof(AlwaysShowZeroLevel), typeof(bool), typeof(NumericAxisY), true);

    public static readonly BindableProperty AutoRangeModeProperty =
        BindableProperty.Create(nameof(AutoRangeMode), typeof(AutoRangeMode), typeof(NumericAxisY), AutoRangeMode.VisibleValues);

    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(AxisTitle), typeof(NumericAxisY), propertyChanged: OnPartChanged);

    public static readonly BindableProperty RangeProperty =
        BindableProperty.Create(nameof(Range), typeof(NumericRange), typeof(NumericAxisY), propertyChanged: OnPartChanged);

    public bool AlwaysShowZeroLevel
    {
        get => (bool)GetValue(AlwaysShowZeroLevelProperty);
        set => SetValue(AlwaysShowZeroLevelProperty, value);
    }

    public AutoRangeMode AutoRangeMode
    {
        get => (AutoRangeMode)GetValue(AutoRangeModeProperty);
        set => SetValue(AutoRangeModeProperty, value);
    }

    public AxisTitle Title
    {
        get => (AxisTitle)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public NumericRange Range
    {
        get => (NumericRange)GetValue(RangeProperty);
        set => SetValue(RangeProperty, value);
    }
}
