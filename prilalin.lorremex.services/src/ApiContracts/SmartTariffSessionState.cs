/*
 * Session states. Unset is 0, which is the value of an uninitialized field.
 */
namespace prilalin.lorremex.services.ApiContracts;

public enum SmartTariffSessionState
{
    Unset,
    Planned,
    Started,
    Stopped,
    Ambiguous,
    Coherent
}
