namespace prilalin.lorremex.services.Services;


/// <summary>
/// Inserted is zero. Exists means the EVSE was already present.
/// </summary>
public enum EvseServiceState
{
    Inserted,
    Exists,
    // Names the pairing wizard switches on: an EVSE already paired with the user needs no change;
    // GrantedLocalUpdateFw asks for the wallbox's firmware versions to be stored locally.
    GrantedNoChanges = Exists,
    GrantedLocalUpdateFw = 2
}
