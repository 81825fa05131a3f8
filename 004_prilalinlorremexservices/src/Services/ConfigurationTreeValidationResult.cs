namespace prilalin.lorremex.services.Services;

/// <summary>
/// Values are explicit, so reordering members keeps their numbers. Ok is zero and the default.
/// </summary>
public enum ConfigurationTreeValidationResult
{
    Ok = 0,
    SupplyThreephaseGridMinPowerOutOfRange = 1,
    SupplyMonophaseGridMinMaxPowerOutOfRange = 2,
    WallboxMaxCurrentOutOfRange = 3,
    WallboxMaxCurrentOutOfRangeForChargyMode3 = 4,
    WallboxMaxCurrentOutOfRangeForChargyMode2 = 5,
    SupplyThreephaseGridMaxPowerOutOfRangeForCt100 = 6,
    SupplyThreephaseGridMaxPowerOutOfRangeForCt30 = 7,
    UrbanMaxCurrentOutOfRange = 8
}
