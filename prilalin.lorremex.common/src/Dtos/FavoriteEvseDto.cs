/*
 * Extends UrbanDto with an observable favorite flag, a master-slave flag, and a
 * state/charge-session pair for each of a left and right side. The toolkit's source generator
 * turns each annotated field into a property that raises change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.BleModel.Dtos;

namespace prilalin.lorremex.common.Dtos;

public partial class FavoriteEvseDto : UrbanDto {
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

    [ObservableProperty]
    private bool _isMasterSlaveManaged;
    
    /// <summary>
    /// The left and right DTOs start null here until assigned.
    /// </summary>
    public FavoriteEvseDto() {}

    /// <summary>
    /// Identification and operating mode go straight to UrbanDto; the fields added here stay unset.
    /// </summary>
    public FavoriteEvseDto(string serialNumber, string puk, EVSEOperationgMode wallboxOperatingMode) 
        : base(serialNumber, puk, wallboxOperatingMode) { }
}
