/*
 * Holds one DataTreeValidator.Node shared across the app. readonly stops the field from being
 * reassigned, but not the node from being changed.
 */
namespace prilalin.lorremex.services.Services;

public static class DeviceParameters
{
    public static readonly DataTreeValidator.Node Tree =
        new (1, 16, 32, false, false, false, false, false, false, false, false, false, null);
}
