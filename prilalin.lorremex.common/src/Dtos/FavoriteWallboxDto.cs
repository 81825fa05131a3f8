/*
 * Adds to WallboxDto the same observable favorite flag, master-slave flag and left/right state and
 * charge-session pairs, each exposed through a generated property.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.BleModel.Dtos;

namespace prilalin.lorremex.common.Dtos;

public partial class FavoriteWallboxDto : WallboxDto {
    [ObservableProperty]
    private bool _isFavorite;
    
    // Left
    [ObservableProperty] 
    private EvseStateVerboseDto _evseStateVerboseDtoLeft;
    [ObservableProperty]
    private ChargeSessionDto _chargeSessionDtoLeft;
    
    // Right
    [ObservableProperty] 
    private EvseStateVerboseDto _evseStateVerboseDtoRight;
    [ObservableProperty]
    private ChargeSessionDto _chargeSessionDtoRight;

    /// <summary>
    /// The generated property is IsMasterSlaveManaged and starts false.
    /// </summary>
    [ObservableProperty]
    private bool _isMasterSlaveManaged;
}
