/*
 * User-level messages; Logout aliases UserLogout, so both carry the value 0.
 */
namespace prilalin.lorremex.common.MessagesCenter;

public enum UserMessages
{
    UserLogout,
    UserIntegrityErrorCheck,
    Logout = UserLogout,
}
