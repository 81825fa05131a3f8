namespace prilalin.lorremex.common.BleModel
{
    /// <summary>
    /// Values are explicit, so reordering members keeps their numbers.
    /// </summary>
    public enum DryContactModes
    {
        Off = 0,
        OnOff = 1,
        PowerModulation = 2,
        // Names the app's pages use for the members above.
        RechargeInterruption = OnOff,
        PowerReduction = PowerModulation,
    }
}
