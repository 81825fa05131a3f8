// Stand-in for CommunityToolkit.Maui's PopupExtensions (not served here): shows a popup over a page.
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Views;

public static class PopupExtensions
{
    /// <summary>Shows the popup over the page without waiting for it to close.</summary>
    public static void ShowPopup(this Page page, Popup popup)
    {
        ArgumentNullException.ThrowIfNull(page);
        ArgumentNullException.ThrowIfNull(popup);
        popup.Show(page);
    }

    /// <summary>Shows the popup over the page and completes with the result it is closed with.</summary>
    public static Task<object> ShowPopupAsync(this Page page, Popup popup, CancellationToken token = default)
    {
        page.ShowPopup(popup);
        return popup.Result.WaitAsync(token);
    }
}
