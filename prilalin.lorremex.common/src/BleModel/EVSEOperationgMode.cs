/*
 * Operating modes of the EVSE, numbered 0 to 6, plus many aliases that share those values. Because
 * aliases share a value, ToString on a mode may return any of its names, so compare values, not
 * strings. Two case labels naming the same value in one switch do not compile.
 */
namespace prilalin.lorremex.common.BleModel
{
    public enum EVSEOperationgMode
    {
        StandaloneStaticMode = 0,
        MasterMode = 1,
        SlaveMode = 2,
        StandaloneDynamicMode = 3,
        SelfConsumptionMode = 4,
        LocalMasterStaticMode = 5,
        /// <summary>
        /// No alias is declared for this value; the State names stop at State5.
        /// </summary>
        LocalSlaveStaticMode = 6,
        Dynamic = StandaloneDynamicMode,
        // Names the BLE layer uses: the parameter value read (State0-5), the configuration each
        // mode writes (SchuckoStandard-SchuckoConsumerEditionStandard), and the mode written.
        State0 = StandaloneStaticMode,
        State1 = MasterMode,
        State2 = SlaveMode,
        State3 = StandaloneDynamicMode,
        State4 = SelfConsumptionMode,
        State5 = LocalMasterStaticMode,
        SchuckoStandard = StandaloneStaticMode,
        Managed = MasterMode,
        Smile = SlaveMode,
        SchuckoDevelopment = StandaloneDynamicMode,
        SchuckoConsumerEditionStandard = SelfConsumptionMode,
        StandaloneStatic = StandaloneStaticMode,
        StandaloneDynamic = StandaloneDynamicMode,
        LocalMasterStatic = LocalMasterStaticMode,
        // Names the app's pages use.
        Master = MasterMode,
        Slave = SlaveMode,
        SLAVE = SlaveMode,
        SLAVE_OCPP = SlaveMode,
        MasterSlave = SlaveMode,
        /// <summary>
        /// None equals 0, which is also default(EVSEOperationgMode).
        /// </summary>
        None = StandaloneStaticMode,
        Dpm = StandaloneDynamicMode,
    }
}
