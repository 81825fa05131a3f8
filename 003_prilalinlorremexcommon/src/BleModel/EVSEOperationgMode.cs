namespace prilalin.lorremex.common.BleModel
{
    /// <summary>
    /// Members carry explicit numbers; their order here does not set them.
    /// </summary>
    public enum EVSEOperationgMode
    {
        StandaloneStaticMode = 0,
        MasterMode = 1,
        SlaveMode = 2,
        StandaloneDynamicMode = 3,
        SelfConsumptionMode = 4,
        LocalMasterStaticMode = 5,
        LocalSlaveStaticMode = 6,
        Dynamic = StandaloneDynamicMode,
    }
}
