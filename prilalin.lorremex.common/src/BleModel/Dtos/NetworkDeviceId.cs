namespace prilalin.lorremex.common.BleModel.Dtos;

/// <summary>
/// Values are implicit: Lan1 is 0 and Br0 is 5; inserting shifts later ones.
/// </summary>
public enum NetworkDeviceId
{
    Lan1,
    Lan2,
    Lan3,
    Usb0,
    Wlan0,
    Br0,
    // The device that carries each internet connection.
    WanEthernet = Lan3,
    WanWifi = Wlan0,
    WanMobile = Usb0
}
