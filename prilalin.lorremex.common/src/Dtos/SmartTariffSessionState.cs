/*
 * Smart-tariff session states; Regular, Mixed, Optimized and Local reuse 0, 4, 5 and 5.
 */
namespace prilalin.lorremex.common.Dtos;

public enum SmartTariffSessionState
{
    Unset = 0,
    Planned,
    Started,
    Stopped,
    Ambiguous,
    Coherent,
    Regular = Unset,
    Mixed = Ambiguous,
    Optimized = Coherent,
    Local = Coherent,
}
