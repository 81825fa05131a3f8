namespace prilalin.lorremex.common.MessagesCenter;

/// <summary>
/// Tab shell state: busy, or switching between sign-in and tabs.
/// </summary>
public enum TabMessages
{
    Busy,
    SwitchToAuth,
    SwitchToTabs
}
