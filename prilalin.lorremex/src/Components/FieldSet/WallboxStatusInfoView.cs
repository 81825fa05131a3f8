/*
 * Defines a reusable MAUI view exposing a wallbox's active flag, verbose EVSE state, charge
 * session and a position flag as bindable properties for a parent page to bind. Each CLR property
 * only reads or writes its BindableProperty, so bindings and change notification keep working.
 */
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Behaviors;
using prilalin.lorremex.Converters;
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.common.Dtos;


namespace prilalin.lorremex.Components.FieldSet;

public partial class WallboxStatusInfoView : ContentView
{
    /// <summary>
    /// With no default given, the two bool properties start false and the DTO properties start
    /// null, so the view must cope with absent state or session data.
    /// </summary>
    public static readonly BindableProperty IsActiveProperty = BindableProperty.Create(nameof(IsActive), typeof(bool), typeof(WallboxStatusInfoView));
    public static readonly BindableProperty EvseStateVerboseProperty = BindableProperty.Create(nameof(EvseStateVerbose), typeof(EvseStateVerboseDto), typeof(WallboxStatusInfoView));
    public static readonly BindableProperty ChargeSessionProperty = BindableProperty.Create(nameof(ChargeSession), typeof(ChargeSessionDto), typeof(WallboxStatusInfoView));
    /// <summary>
    /// Unlike IsActive, this flag defaults to true when nothing is bound.
    /// </summary>
    public static readonly BindableProperty IsPositionRightProperty = BindableProperty.Create(nameof(IsPositionRight), typeof(bool), typeof(WallboxStatusInfoView), defaultValue: true);

    public bool IsActive
    {
        get => (bool)GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }

    public EvseStateVerboseDto EvseStateVerbose
    {
        get => (EvseStateVerboseDto)GetValue(EvseStateVerboseProperty);
        set => SetValue(EvseStateVerboseProperty, value);
    }

    public ChargeSessionDto ChargeSession
    {
        get => (ChargeSessionDto)GetValue(ChargeSessionProperty);
        set => SetValue(ChargeSessionProperty, value);
    }

    public bool IsPositionRight
    {
        get => (bool)GetValue(IsPositionRightProperty);
        set => SetValue(IsPositionRightProperty, value);
    }


    public WallboxStatusInfoView()
    {
        // Builds the view's content from the generated partial half of this class; without it the
        // view shows nothing.
        InitializeComponent();
    }
}
