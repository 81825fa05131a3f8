/*
 * Extends WallboxDto into a wallbox with a list of sockets, split into one primary and one
 * secondary through each socket's IsPrimary flag.
 */
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Helpers;
using prilalin.lorremex.common.Interfaces.Models;

namespace prilalin.lorremex.common.Dtos;

public class UrbanDto : WallboxDto, IUrban {

    public UrbanDto() { }
    /// <summary>
    /// WallboxType is derived only for a serial number of at least six characters; a null, empty or
    /// shorter one leaves it unset, for example "AB12" leaves it unset.
    /// </summary>
    public UrbanDto(string serialNumber, string puk, EVSEOperationgMode wallboxOperatingMode)
    {
        SerialNumber = serialNumber;
        Puk = puk;
        if (!string.IsNullOrEmpty(serialNumber) && serialNumber.Length >= 6)
        {
            WallboxType = DeviceProfileHelper.GetNameBySerialNumber(serialNumber);
        }
        // Replaces any existing attribute object with a new one holding only the operating mode.
        WallboxAttribute = new WallboxAttributeDto()
        {
            OperationgMode = wallboxOperatingMode
        };
    }
    public IList<ISocket> Sockets { get; set; }

    /// <summary>
    /// Single throws unless exactly one socket is primary.
    /// </summary>
    public ISocket PrimarySocket => Sockets.Single(o => o.IsPrimary);

    /// <summary>
    /// Needs exactly one non-primary socket, so three sockets with one primary make this throw even
    /// though PrimarySocket works.
    /// </summary>
    public ISocket SecondarySocket => Sockets.Single(o => !o.IsPrimary);
}
