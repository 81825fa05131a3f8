/*
 * One Wi-Fi scan result, its SSID and whether the user has selected it.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace prilalin.lorremex.common.Dtos;

public partial class WifiResultDto : ObservableObject
{
    [ObservableProperty]
    private string _ssid;

    [ObservableProperty]
    private bool _isSelected;
}
