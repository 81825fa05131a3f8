/*
 * Android effect that restyles the native control it attaches to with a fixed background tint, a
 * drawable background, left padding and vertically centred text. Any failure while attaching is
 * logged through Serilog instead of being thrown, and detaching restores nothing.
 */
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Platform;
using Serilog;
using static Android.Graphics.Drawables.GradientDrawable;
using Platform = Microsoft.Maui.ApplicationModel.Platform;
using RelativeLayout = Android.Widget.RelativeLayout;


namespace prilalin.lorremex.Platforms.Android.Effects;

public class AndroidPlainEntryEffect : PlatformEffect
{
    protected override void OnAttached()
    {
        try
        {
            if (Control != null)
            {
                var gradientbackground = global::Android.Graphics.Color.Rgb(239, 239, 239);
                Control.BackgroundTintList = global::Android.Content.Res.ColorStateList.ValueOf(gradientbackground);
                
                // A control that is not a TextView throws here; the catch below logs it, but the
                // tint set just above stays applied.
                var nativeEditText = (TextView)Control;
                nativeEditText.Background = Platform.AppContext.GetDrawable( Resource.Drawable.entry_bordersnative);
                nativeEditText.SetPadding(25, 0, 0, 0);
                nativeEditText.Gravity = GravityFlags.CenterVertical;
            }
        }
        catch (Exception ex)
        {
            Log.Error("{@Method} Unable to set property on attached control: {@Error}", nameof(OnAttached), ex);
        }
    }

    protected override void OnDetached()
    {

    }
}
