/// <summary>
/// Succeeded is zero, so a default result reads as success.
/// </summary>
public enum LoginSilentResult
{
    Succeeded,
    SessionExpiredGoOnline,
    Failed,
    Offline = SessionExpiredGoOnline,
    // Names the login page reads, joined to the members above.
    LoggedIn = Succeeded,
    NotAuthorized = SessionExpiredGoOnline,
    Failure = Failed,
}
