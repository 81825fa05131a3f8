namespace prilalin.lorremex.services.Resources;

using ApiContracts.Request;

public interface IRpcResource
{
    /// <summary>
    /// Every command takes its request contract first and the wallbox serial second.
    /// </summary>
    Task PlayChargeAsync (PlayChargeRpcContract request, string serialNumber);
    
    /// <summary>
    /// Dirottato su REST per evitare CORS su browser
    /// </summary>
    Task StopChargeAsync (StopChargeRpcContract request, string serialNumber);
    
    /// <summary>
    /// These commands return a Task with no result, so completion or a fault is the only outcome
    /// signal.
    /// </summary>
    Task StartChargeAsync (StartChargeRpcContract request, string serialNumber);
    
    /// <summary>
    /// Utilizzata sia per configurare Solar che Smart Tariff.
    /// Per Smart Tariff Ã¨ LEGACY (SE = 0) (sostituita da una dedicata in REST)
    /// </summary>
    Task ChangeSchedulingAsync (ChangeSchedulingRpcContract request, string serialNumber);

    /// <summary>
    /// Da Mismatched firmware per CPE, creata per CPO redirect in REST (OCPP).
    /// CT-30 non supportata.
    /// </summary>
    Task ChangeSccLimitAsync (ChangeSccLimitRpcContract request, string serialNumber);

    /// <summary>
    /// Da Mismatched firmware per CPE, creata per CPO redirect in REST (OCPP).
    /// CT-30 supportata, richiede ConfigSet di azzeramento in aggiunta
    /// </summary>
    #pragma warning disable CS0618 // Type or member is obsolete

    Task ChangeAutostartAsync (ChangeAutostartRpcContract request, string serialNumber);

    /// <summary>
    /// CS0618 stays disabled until the restore below, so it covers this member as well.
    /// </summary>
    Task SetLocalMasterStaticAvailablePowerAsync (SetLocalMasterStaticAvailablePowerRpcContract request, string serialNumber);
    
    #pragma warning restore CS0618 // Type or member is obsolete

    /// <summary>
    /// DEPRECATED StartTransaction, StopTransaction
    /// </summary>
    /// <param name="serialNumber"></param>
    /// <param name="request"></param>
    Task ChangeOcppAsync (OcppRpcContract request, string serialNumber);
}
