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
        DifferentNetwork,
        // Names the app's pages use for the members above.
        StandBy = Standby,
        Suspended = EVConnectedAuthorized,
        Abort = EVConnectedWaitPower,
        ChargingEnded = Finishing,
        EndCharge = EVConnectedWaitAuth,
        DetectionGFCI = EVSEError,
        Faulted = EVSEError,
        NotCharging = Standby,
        Locked = EVConnectedWaitAuth,
        Undefined = Unknown,
        WAIT = Standby,
        CONNECTED_TO_BOX = EVConnectedWaitAuth,
        AUTHORIZED_CAR = EVConnectedAuthorized,
        CHARGING = Charging,
        FINISH = Finishing,
        UNAUTHORIZED_CAR = Preparing,
        ERROR = EVSEError,
        Charging_CeasingSoon = Charging,
        Charging_Reduced = Charging,
        Charging_Reduced_HighTemperature = Charging,
    }
}
