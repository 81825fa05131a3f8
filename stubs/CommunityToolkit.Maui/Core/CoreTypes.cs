// Stand-in for CommunityToolkit.Maui.Core (not served here): the event args and enum the app's code and XAML name.
namespace CommunityToolkit.Maui.Core;

/// <summary>Raised by Popup.Opened once the popup is shown.</summary>
public class PopupOpenedEventArgs : EventArgs
{
}

/// <summary>Raised by TouchBehavior.TouchGestureCompleted after a completed tap.</summary>
public class TouchGestureCompletedEventArgs : EventArgs
{
}

/// <summary>Colour of the status bar's text and icons.</summary>
public enum StatusBarStyle
{
    Default,
    DarkContent
}
