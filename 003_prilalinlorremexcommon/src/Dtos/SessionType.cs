namespace prilalin.lorremex.common.Dtos;

/// <summary>
/// NoSessionType sits last and is separate from the zero SessionTypeUnknown.
/// </summary>
public enum SessionType
{
    SessionTypeUnknown = 0,
    SessionTypeObsoleteApp,
    SessionTypeKey,
    SessionTypeRFID,
    SessionTypeAuthWithApp,
    SessionTypeAuthWithRFID,
    SessionTypeAutostartOn,
    NoSessionType,
    RemoteStart = SessionTypeAuthWithApp,
    LocalAuthorization = SessionTypeAuthWithRFID,
    Cable = SessionTypeKey,
    GreenPlug = SessionTypeAutostartOn,
}
