/// <summary>
/// Succeeded is zero, so a default result reads as success.
/// </summary>
public enum LoginSilentResult
{
    Succeeded,
    SessionExpiredGoOnline,
    Failed,
    Offline = SessionExpiredGoOnline,
}
