// Stand-in for DevExpress.Maui.Controls.TabViewItem (not served here): one tab declared in XAML, a header text
// and the view shown while the tab is selected.
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace DevExpress.Maui.Controls;

[ContentProperty(nameof(Content))]
public class TabViewItem : BindableObject
{
    public static readonly BindableProperty HeaderTextProperty =
        BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(TabViewItem));

    public static readonly BindableProperty HeaderFontAttributesProperty =
        BindableProperty.Create(nameof(HeaderFontAttributes), typeof(FontAttributes), typeof(TabViewItem), FontAttributes.None);

    public static readonly BindableProperty HeaderPaddingProperty =
        BindableProperty.Create(nameof(HeaderPadding), typeof(Thickness), typeof(TabViewItem), default(Thickness));

    public static readonly BindableProperty ContentProperty =
        BindableProperty.Create(nameof(Content), typeof(View), typeof(TabViewItem));

    public string HeaderText
    {
        get => (string)GetValue(HeaderTextProperty);
        set => SetValue(HeaderTextProperty, value);
    }

    public FontAttributes HeaderFontAttributes
    {
        get => (FontAttributes)GetValue(HeaderFontAttributesProperty);
        set => SetValue(HeaderFontAttributesProperty, value);
    }

    public Thickness HeaderPadding
    {
        get => (Thickness)GetValue(HeaderPaddingProperty);
        set => SetValue(HeaderPaddingProperty, value);
    }

    public View Content
    {
        get => (View)GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }
}
