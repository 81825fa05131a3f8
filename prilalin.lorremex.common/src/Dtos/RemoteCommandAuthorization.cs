namespace prilalin.lorremex.common.Dtos;

/// <summary>
/// Nothing is zero so no remote action is allowed by default.
/// </summary>
public enum RemoteCommandAuthorization
{
    Nothing = 0,
    StartCharge,
    StopCharge,
    PlayCharge,
    RemoteStart = StartCharge,
    RemoteStop = StopCharge,
    ManualStart = PlayCharge,
    // Names the app's pages use for the members above.
    None = Nothing,
    Start = StartCharge,
    Stop = StopCharge,
    Play = PlayCharge,
}
