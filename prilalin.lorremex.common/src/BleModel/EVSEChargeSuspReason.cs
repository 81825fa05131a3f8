namespace prilalin.lorremex.common.BleModel
{
    /// <summary>
    /// Unknown is 0, so an unset reason reads as Unknown.
    /// </summary>
    public enum EVSEChargeSuspReason
    {
        Unknown = 0,
        DynamicPM = 1,
        Thermal = 2,
        User = 3,
        SelfConsumption = 4,
        ScheduledCharging = 5,
        SmartTariff = 6,
        // Names the app's pages use for the members above.
        TemperatureHigh = Thermal,
        ControlPilotAbort = User,
        Error = 7,
    }
}
