// Stand-in for DevExpress.Maui.Controls.SimpleButton (not served here): a MAUI Button with the icon and
// alignment properties the app's styles set.
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace DevExpress.Maui.Controls;

public class SimpleButton : Button
{
    /// <summary>
    /// These five properties are only stored: the Button draws no icon and keeps its own text
    /// layout, whereas the DevExpress button aligns its content by HorizontalContentAlignment and
    /// shows Icon tinted by the icon colors.
    /// </summary>
    public static readonly BindableProperty HorizontalContentAlignmentProperty =
        BindableProperty.Create(nameof(HorizontalContentAlignment), typeof(TextAlignment), typeof(SimpleButton), TextAlignment.Center);

    public static readonly BindableProperty IconProperty =
        BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(SimpleButton));

    public static readonly BindableProperty IconColorProperty =
        BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(SimpleButton));

    public static readonly BindableProperty DisabledIconColorProperty =
        BindableProperty.Create(nameof(DisabledIconColor), typeof(Color), typeof(SimpleButton));

    public static readonly BindableProperty PressedIconColorProperty =
        BindableProperty.Create(nameof(PressedIconColor), typeof(Color), typeof(SimpleButton));

    public TextAlignment HorizontalContentAlignment
    {
        get => (TextAlignment)GetValue(HorizontalContentAlignmentProperty);
        set => SetValue(HorizontalContentAlignmentProperty, value);
    }

    public ImageSource Icon
    {
        get => (ImageSource)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public Color IconColor
    {
        get => (Color)GetValue(IconColorProperty);
        set => SetValue(IconColorProperty, value);
    }

    public Color DisabledIconColor
    {
        get => (Color)GetValue(DisabledIconColorProperty);
        set => SetValue(DisabledIconColorProperty, value);
    }

    public Color PressedIconColor
    {
        get => (Color)GetValue(PressedIconColorProperty);
        set => SetValue(PressedIconColorProperty, value);
    }
}
