/*
 * Content view that greys out its content and blocks input to it while IsDisabled is true, through
 * a property-changed callback on the bindable property.
 */
using System.Reflection.Metadata;

namespace prilalin.lorremex.Components.Content;

public partial class DisableControlTemplate : ContentView
{
    public static readonly BindableProperty IsDisabledProperty =
        BindableProperty.Create("IsDisabled", typeof(bool), typeof(DisableControlTemplate), false, propertyChanged: InnerProperyChanged);

    private static void InnerProperyChanged(BindableObject bindable, object oldvalue, object newvalue)
    {
        var view = ((ContentView)bindable);
        // True halves the opacity and makes the view input-transparent; false or a non-bool value
        // restores full opacity and input.
        view.Opacity = (newvalue is bool boolvalue && boolvalue) ? 0.5 : 1;
        view.InputTransparent = (newvalue is bool boolvalue2 && boolvalue2);
    }

    public bool IsDisabled
    {
        get
        {
            return (bool)GetValue(IsDisabledProperty);
        }
        set
        {
            SetValue(IsDisabledProperty, value);
        }
    }



    public DisableControlTemplate()
    {
        InitializeComponent();
    }
}
