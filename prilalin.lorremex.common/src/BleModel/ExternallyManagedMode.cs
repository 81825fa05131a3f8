namespace prilalin.lorremex.common.BleModel
{
    /// <summary>
    /// Off is 0, the value when no mode is set.
    /// </summary>
    public enum ExternallyManagedMode
    {
        Off = 0,
        ScheduledCharging = 1,
        SmartTariff = 2,
        // Names the app's pages use for the members above.
        Invalid = Off,
        ExternallyManagedEco = SmartTariff,
        ExternallyManagedMasterSlaveEco = SmartTariff,
    }
}
