/*
 * Holds one wallbox's type, serial number, name and network, plus an IsSelected flag for choosing
 * it from a list. The [ObservableProperty] fields become generated public properties that raise
 * change notifications, so a view bound to IsSelected updates when it is toggled.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace prilalin.lorremex.common.Dtos;
public partial class SelectableWallboxDto : ObservableObject
{
    [ObservableProperty]
    private string _wallboxType;
    [ObservableProperty]
    private string _serialNumber;
    [ObservableProperty]
    private string _wallboxName;
    [ObservableProperty]
    private string _network;
    [ObservableProperty]
    private bool _isSelected;
    public SelectableWallboxDto(string wallboxType, string serialNumber, string wallboxName, string network, bool isSelected)
    {
        // Assigns through the generated properties rather than the fields, so each assignment
        // raises its change notification.
        WallboxType = wallboxType;
        SerialNumber = serialNumber;
        WallboxName = wallboxName;
        Network = network;
        IsSelected = isSelected;
    }
}
