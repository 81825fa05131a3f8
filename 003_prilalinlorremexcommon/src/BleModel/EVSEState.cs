namespace prilalin.lorremex.common.BleModel
{
    public enum EVSEState
    {
        Unknown,
        Standby,
        EVConnectedWaitAuth,
        Charging,
        EVSEError,
        EVConnectedAuthorized,
        EVConnectedWaitPower,
        Preparing,
        Unavailable,
        Finishing,
        Reserved,
        /// <summary>
        /// SmartTariffPause follows as 101; members above run 0 to 10 implicitly.
        /// </summary>
        ScheduledPause = 100,
        SmartTariffPause,
        /// <summary>
        /// A favourite wallbox that now belongs to a network the user is not in.
        /// </summary>
        DifferentNetwork
    }
}
