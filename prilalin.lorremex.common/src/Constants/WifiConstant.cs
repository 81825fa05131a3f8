/*
 * Holds one fixed Wi-Fi password marker string, EmptyPassword, which is non-empty.
 */
namespace prilalin.lorremex.common.Constants;

public static class WifiConstant
{
    public const string EmptyPassword = "***EMPTY***";
}
