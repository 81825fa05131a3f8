namespace prilalin.lorremex.common.MessagesCenter;

/// <summary>
/// Tab shell state: busy, or switching between sign-in and tabs.
/// </summary>
public enum TabMessages
{
    Busy,
    SwitchToAuth,
    SwitchToTabs,
    // Names the app sends and waits for, joined to the members above.
    GoToAuth = SwitchToAuth,
    GoToIndex = SwitchToTabs,
    NAVIGATE_LOGIN = SwitchToTabs,
    MainPage = SwitchToTabs,
    ShowAlert = Busy,
    EnableDisalbeTabBar = Busy,
}
