/*
 * Charging-session origins numbered 0 to 7; the remaining names are aliases.
 */
namespace prilalin.lorremex.common.Dtos;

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
    /// <summary>
    /// RemoteStart is 4 and LocalAuthorization is 5, the app- and RFID-authorized session values.
    /// </summary>
    RemoteStart = SessionTypeAuthWithApp,
    LocalAuthorization = SessionTypeAuthWithRFID,
    Cable = SessionTypeKey,
    GreenPlug = SessionTypeAutostartOn,
    // Names the app's pages use for the members above.
    SessionUnknown = SessionTypeUnknown,
    SessionFromApp = SessionTypeAuthWithApp,
    SessionFromKey = SessionTypeKey,
    SessionFromRFID = SessionTypeRFID,
    SessionFromAppWithRFID = SessionTypeAuthWithRFID,
    SessionAutostart = SessionTypeAutostartOn,
    SessionObsoleteApp = SessionTypeObsoleteApp,
    /// <summary>
    /// Maps to NoSessionType, which is value 7.
    /// </summary>
    SessionUnknownWithTelemetry = NoSessionType,
    /// <summary>
    /// TestNoAuth equals 6, the same value as GreenPlug and SessionAutostart.
    /// </summary>
    TestNoAuth = SessionTypeAutostartOn,
}
