namespace prilalin.lorremex.services.Services;


/// <summary>
/// Inserted is zero. Exists means the EVSE was already present.
/// </summary>
public enum EvseServiceState
{
    Inserted,
    Exists
}
