/*
 * A MAUI content view that holds eight bindable values describing one transaction (the DTO,
 * averages, authorization details, adjusted start and end times, and a duration string) for its
 * markup to bind to. Each static BindableProperty field is the key under which a value is stored.
 * The matching CLR property only reads or writes that key through GetValue and SetValue. The
 * constructor builds the visual tree; nothing here computes or validates the values.
 */
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.Localizations;
using Microsoft.Maui.Layouts;
using Serilog;
using CommunityToolkit.Maui.Core;
using prilalin.lorremex.Converters;

namespace prilalin.lorremex.Features.TelemetryChart.ContentViews;

public partial class TelemetryHeader : ContentView
{
    /// <summary>
    /// No default value is passed to any Create call here, so each property starts at its type's
    /// default: null for the DTO and strings, TimeSpan.Zero, 0.0, and DateTime.MinValue. Binding
    /// mode defaults to OneWay, and no change callback is registered.
    /// </summary>
    public static readonly BindableProperty ChargesTransactionProperty =
        BindableProperty.Create(nameof(ChargesTransaction), typeof(ChargesTransactionDto), typeof(TelemetryHeader));
    public static readonly BindableProperty AverageTimeProperty =
        BindableProperty.Create(nameof(AverageTime), typeof(TimeSpan), typeof(TelemetryHeader));
    public static readonly BindableProperty AveragePowerProperty =
        BindableProperty.Create(nameof(AveragePower), typeof(double), typeof(TelemetryHeader));
    public static readonly BindableProperty AuthorizationMethodProperty =
        BindableProperty.Create(nameof(AuthorizationMethod), typeof(string), typeof(TelemetryHeader));
    public static readonly BindableProperty UserAuthorizerProperty =
        BindableProperty.Create(nameof(UserAuthorizer), typeof(string), typeof(TelemetryHeader));
    public static readonly BindableProperty AdjustedStartTimeProperty =
        BindableProperty.Create(nameof(AdjustedStartTime), typeof(DateTime) ,typeof(TelemetryHeader));
    public static readonly BindableProperty AdjustedEndTimeProperty =
        BindableProperty.Create(nameof(AdjustedEndTime), typeof(DateTime),typeof(TelemetryHeader));
    /// <summary>
    /// Duration is plain text that is set on its own; nothing here derives it from
    /// AdjustedStartTime or AdjustedEndTime.
    /// </summary>
    public static readonly BindableProperty DurationProperty =
        BindableProperty.Create(nameof(Duration), typeof(string),typeof(TelemetryHeader));

    public ChargesTransactionDto ChargesTransaction
    {
        // Bindings write through SetValue directly rather than through these setters, so logic
        // added to a setter would not run on binding updates.
        get => (ChargesTransactionDto)GetValue(ChargesTransactionProperty);
        set => SetValue(ChargesTransactionProperty, value);
    }
    public TimeSpan AverageTime
    {
        get => (TimeSpan)GetValue(AverageTimeProperty);
        set => SetValue(AverageTimeProperty, value);
    }
    public double AveragePower
    {
        get => (double)GetValue(AveragePowerProperty);
        set => SetValue(AveragePowerProperty, value);
    }
    public string AuthorizationMethod
    {
      get =>  (string)GetValue(AuthorizationMethodProperty);
      set => SetValue(AuthorizationMethodProperty, value);
    }
    public string UserAuthorizer
    {
        get =>  (string)GetValue(UserAuthorizerProperty);
        set => SetValue(UserAuthorizerProperty, value);
    }
    public DateTime AdjustedStartTime
    {
        get => (DateTime)GetValue(AdjustedStartTimeProperty);
        set => SetValue(AdjustedStartTimeProperty, value);
    }
    public DateTime AdjustedEndTime
    {
        get => (DateTime)GetValue(AdjustedEndTimeProperty);
        set => SetValue(AdjustedEndTimeProperty, value);
    }

    public string Duration
    {
        get => (string)GetValue(DurationProperty);
        set => SetValue(DurationProperty, value);
    }

    public TelemetryHeader()
    {
        // This builds the view from its markup, whose bindings read the properties above.
        InitializeComponent();
    }
}
