/*
 * Exposes a display card's values as bindable properties for its markup to bind. Each CLR property
 * is a thin GetValue/SetValue wrapper over a static BindableProperty registered on WBInfoBox, so
 * bindings, styles and code all go through the same property store. The class holds no logic and
 * links no property to another. Every text value arrives as a ready-made string, and TapCommand
 * with its parameter is passed through for the markup to invoke.
 */
using System.Windows.Input;

namespace prilalin.lorremex.Components;

public partial class WBInfoBox : ContentView
{
  /// <summary>
  /// Independent of WallboxName: setting the name never changes this flag, so callers set both.
  /// </summary>
  public bool WallboxNameIsVisible
  {
    // Unboxing is valid even before any value is set, because the registration's implicit default
    // for bool is false rather than null.
    get { return (bool)GetValue(WallboxNameIsVisibleProperty); }
    set { SetValue(WallboxNameIsVisibleProperty, value); }
  }

  public string WallboxName
  {
    get { return (string)GetValue(WallboxNameProperty); }
    set { SetValue(WallboxNameProperty, value); }
  }

  /// <summary>
  /// Date, Time and DateAndTime are stored separately with no change callbacks, so setting one
  /// never updates the others.
  /// </summary>
  public string Date
  {
    get { return (string)GetValue(DateProperty); }
    set { SetValue(DateProperty, value); }
  }

  public string Time
  {
    get { return (string)GetValue(TimeProperty); }
    set { SetValue(TimeProperty, value); }
  }

  /// <summary>
  /// Kept as text with no unit or number formatting here, so a value like "12.5 kWh" must be built
  /// by the caller.
  /// </summary>
  public string KWH
  {
    get { return (string)GetValue(KWHProperty); }
    set { SetValue(KWHProperty, value); }
  }

  public string Duration
  {
    get { return (string)GetValue(DurationProperty); }
    set { SetValue(DurationProperty, value); }
  }

  public string AuthenticationStatus
  {
    get { return (string)GetValue(AuthenticationStatusProperty); }
    set { SetValue(AuthenticationStatusProperty, value); }
  }

  public bool RfidSerialNumberIsVisible
  {
    get { return (bool)GetValue(RfidSerialNumberIsVisibleProperty); }
    set { SetValue(RfidSerialNumberIsVisibleProperty, value); }
  }

  public string RfidSerialNumber
  {
    get { return (string)GetValue(RfidSerialNumberProperty); }
    set { SetValue(RfidSerialNumberProperty, value); }
  }

  /// <summary>
  /// Null until bound or set; this class never executes the command itself.
  /// </summary>
  public ICommand TapCommand
  {
    get { return (ICommand)GetValue(TapCommandProperty); }
    set { SetValue(TapCommandProperty, value); }
  }

  /// <summary>
  /// Typed as object so any value can travel with the command; it defaults to null.
  /// </summary>
  public object TapCommandParameter
  {
    get { return GetValue(TapCommandParameterProperty); }
    set { SetValue(TapCommandParameterProperty, value); }
  }

  public string DateAndTime
  {
    get { return (string)GetValue(DateAndTimeProperty); }
    set { SetValue(DateAndTimeProperty, value); }
  }

  public bool IsSelectionMode
  {
    get { return (bool)GetValue(IsSelectionModeProperty); }
    set { SetValue(IsSelectionModeProperty, value); }
  }

  /// <summary>
  /// Defaults to false and is not tied to IsSelectionMode, so IsSelected can be true while
  /// selection mode is off.
  /// </summary>
  public bool IsSelected
  {
    get { return (bool)GetValue(IsSelectedProperty); }
    set { SetValue(IsSelectedProperty, value); }
  }

  public string ImgSrc
  {
    get { return (string)GetValue(ImgSrcProperty); }
    set { SetValue(ImgSrcProperty, value); }
  }

  public string Cost
  {
    get { return (string)GetValue(CostProperty); }
    set { SetValue(CostProperty, value); }
  }

  /// <summary>
  /// Defaults to Colors.Transparent rather than null, so a cost color read before binding is still
  /// a usable color.
  /// </summary>
  public Color CostColor
  {
    get { return (Color)GetValue(CostColorProperty); }
    set { SetValue(CostColorProperty, value); }
  }

  /// <summary>
  /// Registrations without a default value fall back to the type default: false for the bool flags,
  /// and null for strings, ICommand and object.
  /// </summary>
  public static readonly BindableProperty WallboxNameIsVisibleProperty =
      BindableProperty.Create(nameof(WallboxNameIsVisible), typeof(bool), typeof(WBInfoBox));

  public static readonly BindableProperty WallboxNameProperty =
      BindableProperty.Create(nameof(WallboxName), typeof(string), typeof(WBInfoBox));

  public static readonly BindableProperty DateProperty =
      BindableProperty.Create(nameof(Date), typeof(string), typeof(WBInfoBox));

  public static readonly BindableProperty TimeProperty =
      BindableProperty.Create(nameof(Time), typeof(string), typeof(WBInfoBox));

  public static readonly BindableProperty KWHProperty =
      BindableProperty.Create(nameof(KWH), typeof(string), typeof(WBInfoBox));

  public static readonly BindableProperty DurationProperty =
      BindableProperty.Create(nameof(Duration), typeof(string), typeof(WBInfoBox));

  public static readonly BindableProperty AuthenticationStatusProperty =
      BindableProperty.Create(nameof(AuthenticationStatus), typeof(string), typeof(WBInfoBox));

  public static readonly BindableProperty RfidSerialNumberIsVisibleProperty =
      BindableProperty.Create(nameof(RfidSerialNumberIsVisible), typeof(bool), typeof(WBInfoBox));

  public static readonly BindableProperty RfidSerialNumberProperty =
      BindableProperty.Create(nameof(RfidSerialNumber), typeof(string), typeof(WBInfoBox));

  public static readonly BindableProperty TapCommandProperty =
    BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(WBInfoBox));

  public static readonly BindableProperty TapCommandParameterProperty =
      BindableProperty.Create(nameof(TapCommandParameter), typeof(object), typeof(WBInfoBox));

  public static readonly BindableProperty DateAndTimeProperty =
    BindableProperty.Create(nameof(DateAndTime), typeof(string), typeof(WBInfoBox));

  public static readonly BindableProperty IsSelectionModeProperty =
      BindableProperty.Create(nameof(IsSelectionMode), typeof(bool), typeof(WBInfoBox), false);

  public static readonly BindableProperty IsSelectedProperty =
      BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(WBInfoBox), false);

  public static readonly BindableProperty ImgSrcProperty =
      BindableProperty.Create(nameof(ImgSrc), typeof(string), typeof(WBInfoBox));

  public static readonly BindableProperty CostProperty =
      BindableProperty.Create(nameof(Cost), typeof(string), typeof(WBInfoBox));

  public static readonly BindableProperty CostColorProperty =
      BindableProperty.Create(nameof(CostColor), typeof(Color), typeof(WBInfoBox), Colors.Transparent);

  /// <summary>
  /// InitializeComponent builds the markup tree and attaches its bindings to these properties.
  /// </summary>
  public WBInfoBox()
  {
    InitializeComponent();
  }
}
