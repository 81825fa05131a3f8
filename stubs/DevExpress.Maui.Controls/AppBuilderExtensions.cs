// Stand-in for DevExpress.Maui (not served here): UseDevExpress, which the app calls while building MauiApp.
using Microsoft.Maui.Hosting;

namespace DevExpress.Maui;

public static class AppBuilderExtensions
{
    /// <summary>The real call registers native handlers; the stand-in controls are plain MAUI layouts and
    /// views that need none, so the builder is returned as it is.</summary>
    public static MauiAppBuilder UseDevExpress(this MauiAppBuilder builder) => builder;
}
