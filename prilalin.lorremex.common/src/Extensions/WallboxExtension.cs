/*
 * Adds product checks to wallbox DTOs and their collections. The Chargy variants split on the
 * attribute's IsMode2On flag. Multi-socket handling and RPC-only configuration both reduce to the
 * Urban family check. The string overload builds a temporary WallboxDto from the device profile
 * name so it can reuse that check.
 */
using System.Collections.Generic;
using System.Linq;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Helpers;
using prilalin.lorremex.common.Interfaces.Models;

namespace prilalin.lorremex.common.Extensions;

public static class WallboxExtension
{
    public static bool IsChargy(this IWallboxDto wb) =>
        wb.Product is Products.PrilalinBoxChargy;
    
    public static bool IsChargyMode2(this IWallboxDto wb) =>
        IsChargy(wb) && wb.WallboxAttribute.IsMode2On;

    public static bool IsChargyMode3(this IWallboxDto wb) =>
        IsChargy(wb) && !wb.WallboxAttribute.IsMode2On;

    /// <summary>
    /// With no wallboxes the first id is 1. Otherwise it is the highest SlaveId plus 1, so ids 1, 2
    /// and 5 give 6, and gaps are never refilled.
    /// </summary>
    public static byte GetNextAvailableSlaveId(this IEnumerable<IWallboxDto> wbs) =>
        !wbs.SafeAny()
            ? (byte)1
            : (byte)(wbs.Max(x => x.WallboxAttribute.SlaveId) + 1);

    public static bool IsUrban(this IWallboxDto wb) =>
        wb.ProductFamily is ProductFamilies.Urban;

    /// <summary>
    /// For a bare serial number: its device profile code names the product.
    /// </summary>
    public static bool IsUrban(this string serialNumber) =>
        new WallboxDto { WallboxType = DeviceProfileHelper.GetNameBySerialNumber(serialNumber) }.IsUrban();

    public static bool ManageConfigurationViaRPCOnly(this IWallboxDto wb) =>
        IsMultiSockets(wb);

    public static bool IsMultiSockets(this IWallboxDto wb) =>
        IsUrban(wb);

    /// <summary>
    /// A non-Urban wallbox returns its own serial for either socket. An Urban one must also
    /// implement IUrban or the cast throws InvalidCastException. Any socket other than Primary
    /// reads the secondary serial.
    /// </summary>
    public static string SocketSerialNumber(this IWallboxDto wb, Sockets socket) =>
        IsMultiSockets(wb)
            ? (socket is Sockets.Primary)
                ? ((IUrban)wb).PrimarySocket.SerialNumber
                : ((IUrban)wb).SecondarySocket.SerialNumber
            : wb.SerialNumber;
}
