/*
 * Session holder: Unknown 0, Me 1, SomeoneElse 2; other names alias these.
 */
namespace prilalin.lorremex.common.Dtos;

public enum AuthenticationStatus { Unknown = 0, Me, SomeoneElse, App = Me, Rfid = SomeoneElse, NoAuth = Unknown, MySession = Me, OtherSession = SomeoneElse }
