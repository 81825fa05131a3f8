namespace prilalin.lorremex.services.ApiContracts;

/// <summary>
/// Live state of a charge session in progress.
/// </summary>
public class ChargeSessionContract
{
    #region Properties

    /// <summary>
    /// Inizio della sessione
    /// </summary>
    public DateTime StartTime { get; set; }

    /// <summary>
    /// Codice univoco della sessione di ricarica
    /// </summary>
    public long SessionId { get; set; }

    /// <summary>
    /// Tempo di ricarica
    /// </summary>
    public TimeSpan ChargeTime { get; set; }

    /// <summary>
    /// Energia erogata
    /// </summary>
    public int ChargeEnergy { get; set; }

    /// <summary>
    /// Indica se la Wallbox lavora in modalità trifase
    /// </summary>
    public bool EvseIsThreePhase { get; set; }

    /// <summary>
    /// Potenza istantanea (aggiornamento ogni 5 secondi)
    /// </summary>
    public decimal InstantChargePower { get; set; }

    /// <summary>
    /// Id dell'utente che ha avviato la sessione di ricarica.
    /// </summary>
    public string UserId { get; set; }

    /// <summary>
    /// Amperaggio istantaneo di ricarica sulla linea 1 - espresso in mA.
    /// </summary>
    public uint LastChargingCurrentInstantL1 { get; set; }

    /// <summary>
    /// Amperaggio istantaneo di ricarica sulla linea 2 - espresso in mA.
    /// </summary>
    public uint LastChargingCurrentInstantL2 { get; set; }

    /// <summary>
    /// Amperaggio istantaneo di ricarica sulla linea 3 - espresso in mA.
    /// </summary>
    public uint LastChargingCurrentInstantL3 { get; set; }

    /// <summary>
    /// Indica se la wallbox sta erogando su almeno due delle tre linee.
    /// </summary>
    public bool CurrentlyChargingInThreePhase => LastChargingCurrentInstantL1 > 0 && LastChargingCurrentInstantL2 > 0 || LastChargingCurrentInstantL1 > 0 && LastChargingCurrentInstantL3 > 0 || LastChargingCurrentInstantL2 > 0 && LastChargingCurrentInstantL3 > 0;

    #endregion
}
