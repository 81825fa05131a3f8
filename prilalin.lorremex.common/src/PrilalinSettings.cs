using System.Globalization;

namespace prilalin.lorremex.common;

/// <summary>
/// App-wide settings shared by every part: the culture the app shows dates and numbers in, and
/// the preference keys they share.
/// </summary>
public static class PrilalinSettings
{
    /// <summary>
    /// Set by the localizator whenever the language changes.
    /// </summary>
    public static CultureInfo CurrentCulture { get; set; } = CultureInfo.CurrentCulture;

    /// <summary>
    /// Preferences key of the last info popup already shown.
    /// </summary>
    public const string ViewedPopupInfo = nameof(ViewedPopupInfo);
}
