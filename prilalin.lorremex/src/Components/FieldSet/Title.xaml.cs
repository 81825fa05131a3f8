/*
 * A reusable header view that copies its bindable properties onto named child elements built by
 * the XAML markup. Each setter stores its value through SetValue, and the OnPropertyChanged
 * override then pushes that value to the matching child. The values it pushes are title and
 * subtitle text and colors, the frame background, and whether the update and connection icons are
 * visible. The children must exist before any of this routing runs, so construction has to finish
 * first.
 */
namespace prilalin.lorremex.Components.FieldSet;

public partial class Title : ContentView
{
    public static readonly BindableProperty LabelTitleProperty = BindableProperty.Create(nameof(LabelTitle), typeof(string), typeof(Label),null);
    public string LabelTitle
    {
        get => (string)GetValue(LabelTitleProperty);
        set
        {
            // SetValue raises a change notification only when the value actually differs, so the
            // extra OnPropertyChanged call below runs the override again even for an unchanged
            // value.
            SetValue(LabelTitleProperty, value);
            OnPropertyChanged();
        }
    }


    public static readonly BindableProperty LabelSubtitleProperty = BindableProperty.Create(nameof(LabelSubtitle), typeof(string), typeof(Title), null);
    public string LabelSubtitle
    {
        get => (string)GetValue(LabelSubtitleProperty);
        set => SetValue(LabelSubtitleProperty, value);
    }

    public static readonly BindableProperty LabelTitleColorProperty = BindableProperty.Create(nameof(LabelTitleColor), typeof(Color), typeof(Title), null);
    public Color LabelTitleColor
    {
        get => (Color)GetValue(LabelTitleColorProperty);
        set => SetValue(LabelTitleColorProperty, value);
    }

    public static readonly BindableProperty LabelSubtitleColorProperty = BindableProperty.Create(nameof(LabelSubtitleColor), typeof(Color), typeof(Title), null);
    public Color LabelSubtitleColor
    {
        get => (Color)GetValue(LabelSubtitleColorProperty);
        set => SetValue(LabelSubtitleColorProperty, value);
    }

    public static readonly BindableProperty FrameBackgroundColorProperty = BindableProperty.Create(nameof(FrameBackgroundColor), typeof(Color), typeof(Title), null);
    public Color FrameBackgroundColor
    {
        get => (Color)GetValue(FrameBackgroundColorProperty);
        set => SetValue(FrameBackgroundColorProperty, value);
    }

    public static readonly BindableProperty PendingUpdateProperty = BindableProperty.Create(nameof(PendingUpdate), typeof(bool), typeof(Title), null);
    public bool PendingUpdate
    {
        get => (bool)GetValue(PendingUpdateProperty);
        set => SetValue(PendingUpdateProperty, value);
    }

    public static readonly BindableProperty IsConnectedProperty = BindableProperty.Create(nameof(IsConnected), typeof(bool), typeof(Title), null);
    public bool IsConnected
    {
        get => (bool)GetValue(IsConnectedProperty);
        set => SetValue(IsConnectedProperty, value);
    }

    /// <summary>
    /// InitializeComponent creates labelTitle, labelSubtitle, titleFrame, updateIcon and
    /// ConnectedIcon, which the override writes to, so it must run before any property is assigned.
    /// </summary>
    public Title()
    {
        InitializeComponent();
    }

    protected override void OnPropertyChanged(string? propertyName = null)
    {
        // Each branch maps exactly one bindable property to one child. A new property needs its
        // own branch here, or its value never reaches the screen. Names matching no branch, such
        // as inherited properties, change no child.
        if (propertyName == LabelTitleProperty.PropertyName)
            labelTitle.Text = LabelTitle;
        else if (propertyName == LabelSubtitleProperty.PropertyName)
            labelSubtitle.Text = LabelSubtitle;
        else if (propertyName == LabelTitleColorProperty.PropertyName)
            labelTitle.TextColor = LabelTitleColor;
        else if (propertyName == LabelSubtitleColorProperty.PropertyName)
            labelSubtitle.TextColor = LabelSubtitleColor;
        else if (propertyName == FrameBackgroundColorProperty.PropertyName)
            titleFrame.BackgroundColor = FrameBackgroundColor;
        else if (propertyName == PendingUpdateProperty.PropertyName)
            updateIcon.IsVisible = PendingUpdate;
        else if (propertyName == IsConnectedProperty.PropertyName)
            ConnectedIcon.IsVisible = IsConnected;
        
        // The base call runs after the child is updated, so PropertyChanged subscribers and
        // inherited handling still see every change.
        base.OnPropertyChanged(propertyName);
    }
}
