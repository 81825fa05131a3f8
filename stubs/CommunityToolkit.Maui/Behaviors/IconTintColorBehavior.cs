// Stand-in for CommunityToolkit.Maui's IconTintColorBehavior (not served here): keeps the tint colour of the
// attached image or button; no platform redraws the icon here.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Behaviors;

public class IconTintColorBehavior : BaseBehavior<View>
{
    public static readonly BindableProperty TintColorProperty =
        BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(IconTintColorBehavior));

    public Color TintColor
    {
        get => (Color)GetValue(TintColorProperty);
        set => SetValue(TintColorProperty, value);
    }
}
