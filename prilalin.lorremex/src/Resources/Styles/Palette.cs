namespace prilalin.lorremex.Resources.Styles;

/// <summary>
/// The app's colours. Styles.xaml publishes each one under its resource key, and converters that
/// pick a colour from a state read them here, so a page and a converter never disagree.
/// </summary>
public static class Palette
{
    public static readonly Color PrilalinBlack = Color.FromArgb("#1D1D1B");
    public static readonly Color PrilalinWhite = Color.FromArgb("#FFFFFF");
    public static readonly Color PrilalinBlue = Color.FromArgb("#0064B4");
    public static readonly Color PrilalinDarkBlue = Color.FromArgb("#003B6F");
    public static readonly Color PrilalinLightBlue = Color.FromArgb("#E0ECF7");
    public static readonly Color PrilalinLightLightBlue = Color.FromArgb("#F2F7FC");
    public static readonly Color PrilalinGray = Color.FromArgb("#8A8A8A");
    public static readonly Color PrilalinLightGray = Color.FromArgb("#E0E0E0");
    public static readonly Color PrilalinLightLightGray = Color.FromArgb("#F4F6F7");
    public static readonly Color PrilalinDanger = Color.FromArgb("#D32F2F");
    public static readonly Color PrilalinYellow = Color.FromArgb("#F5A623");
    public static readonly Color PrilalinSuccess = Color.FromArgb("#2E7D32");
    public static readonly Color PrilalinLightSuccess = Color.FromArgb("#4CAF50");
    public static readonly Color PrilalinTransparent = Colors.Transparent;
}
