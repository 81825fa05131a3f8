/*
 * Lets a caller test a BLE status for success in one call.
 */
using prilalin.lorremex.common.BleModel;

namespace prilalin.lorremex.repositories.Extensions;

public static class BLEPayloadResponseExtension
{
    public static bool Succeeded(this StatusCode status) =>
        status == StatusCode.Success;
}
