/*
 * Keeps observable user, RFID and device counts, each exposed through a generated property.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace prilalin.lorremex.common.Dtos;

public partial class NetworkCountersDto : ObservableObject {

    [ObservableProperty] private int _userCount;
    [ObservableProperty] private int _rfidCount;
    [ObservableProperty] private int _deviceCount;
    
    public NetworkCountersDto CreateDeepCopy()
    {
        // The three counters are value types, so a memberwise copy duplicates them all.
        return (NetworkCountersDto) MemberwiseClone();
    }
}
