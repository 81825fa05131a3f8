/*
 * Defines a reusable content view whose settings are seven bindable properties: an image source,
 * the info box's background color, image, text, text color and visibility, and an error flag. Each
 * CLR property is a thin wrapper that reads and writes through GetValue and SetValue, so bindings,
 * styles and direct assignment all share one value store. Every property is registered with
 * two-way binding by default, so a changed value flows back to a bound source even when the
 * binding declares no mode.
 */
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace prilalin.lorremex.Features.Wallbox;

public partial class InfoView : ContentView
{
    /// <summary>
    /// The default is null, so ImageSrc reads as null until it is set or bound.
    /// </summary>
    public static readonly BindableProperty ImageSrcProperty = BindableProperty.Create("ImageSrc", typeof(string), typeof(InfoView), defaultValue: default(string), BindingMode.TwoWay, null, null, null, null, null);

    /// <summary>
    /// The default is read once, when the type is first used, from the resource key PrilalinWhite in
    /// the first dictionary nested in the application's first merged dictionary. Application
    /// resources must therefore be loaded before any InfoView is created, or this lookup throws.
    /// </summary>
    public static readonly BindableProperty InfoBoxBackgroundColorProperty = BindableProperty.Create("InfoBoxBackgroundColor", typeof(Color), typeof(InfoView), Application.Current.Resources.MergedDictionaries.FirstOrDefault().MergedDictionaries.FirstOrDefault()["PrilalinWhite"] as Color, BindingMode.TwoWay, null, null, null, null, null);

    /// <summary>
    /// Like ImageSrc, this starts as null until a value arrives.
    /// </summary>
    public static readonly BindableProperty InfoBoxImageSrcProperty = BindableProperty.Create("InfoBoxImageSrc", typeof(string), typeof(InfoView), defaultValue: default(string), BindingMode.TwoWay, null, null, null, null, null);

    public static readonly BindableProperty InfoBoxTextProperty = BindableProperty.Create("InfoBoxText", typeof(string), typeof(InfoView), defaultValue: default(string), BindingMode.TwoWay, null, null, null, null, null);

    /// <summary>
    /// The default comes from the same PrilalinWhite lookup as the background color, so the text
    /// and the background start out the same color until one of them is set.
    /// </summary>
    public static readonly BindableProperty InfoBoxTextColorProperty = BindableProperty.Create("InfoBoxTextColor", typeof(Color), typeof(InfoView), Application.Current.Resources.MergedDictionaries.FirstOrDefault().MergedDictionaries.FirstOrDefault()["PrilalinWhite"] as Color, BindingMode.TwoWay, null, null, null, null, null);

    /// <summary>
    /// The default is true, so IsInfoBoxVisible reads true unless a binding or setter turns it off.
    /// </summary>
    public static readonly BindableProperty IsInfoBoxVisibleProperty = BindableProperty.Create("IsInfoBoxVisible", typeof(bool), typeof(InfoView), true, BindingMode.TwoWay, null, null, null, null, null);

    /// <summary>
    /// The default is false, so HasError stays off until it is set or bound.
    /// </summary>
    public static readonly BindableProperty HasErrorProperty = BindableProperty.Create("HasError", typeof(bool), typeof(InfoView), defaultValue: false, BindingMode.TwoWay, null, null, null, null, null);

    public string ImageSrc
    {
        get
        {
            return (string)GetValue(ImageSrcProperty);
        }
        set
        {
            SetValue(ImageSrcProperty, value);
        }
    }

    public Color InfoBoxBackgroundColor
    {
        get
        {
            return (Color)GetValue(InfoBoxBackgroundColorProperty);
        }
        set
        {
            SetValue(InfoBoxBackgroundColorProperty, value);
        }
    }

    public string InfoBoxImageSrc
    {
        get
        {
            return (string)GetValue(InfoBoxImageSrcProperty);
        }
        set
        {
            SetValue(InfoBoxImageSrcProperty, value);
        }
    }

    public string InfoBoxText
    {
        get
        {
            return (string)GetValue(InfoBoxTextProperty);
        }
        set
        {
            SetValue(InfoBoxTextProperty, value);
        }
    }

    public Color InfoBoxTextColor
    {
        get
        {
            return (Color)GetValue(InfoBoxTextColorProperty);
        }
        set
        {
            SetValue(InfoBoxTextColorProperty, value);
        }
    }

    public bool IsInfoBoxVisible
    {
        get
        {
            return (bool)GetValue(IsInfoBoxVisibleProperty);
        }
        set
        {
            SetValue(IsInfoBoxVisibleProperty, value);
        }
    }

    public bool HasError
    {
        get
        {
            return (bool)GetValue(HasErrorProperty);
        }
        set
        {
            SetValue(HasErrorProperty, value);
        }
    }

    /// <summary>
    /// InitializeComponent loads the view's XAML markup and must run before anything named in that
    /// markup is used.
    /// </summary>
    public InfoView()
    {
        InitializeComponent();
    }
}
