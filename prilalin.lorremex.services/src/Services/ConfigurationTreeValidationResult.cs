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
    UrbanMaxCurrentOutOfRange = 8,
    // Names the network wizard's electrical step tests for the results above.
    MaxPowerTooLow = SupplyMonophaseGridMinMaxPowerOutOfRange,
    ThreephaseGridMaxPowerOutOfRange_1 = SupplyThreephaseGridMaxPowerOutOfRangeForCt100,
    ThreephaseGridMaxPowerOutOfRange_max = SupplyThreephaseGridMaxPowerOutOfRangeForCt30,
    // Tested by the electrical step for the ARERA night boost; no rule returns it yet.
    AreraTooLow = 9
}
