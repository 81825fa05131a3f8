/*
 * Validation result: a StatusCode plus error text, settable only within this assembly.
 */
using prilalin.lorremex.common.BleModel;

namespace vellevo.Protocol;

public class StatusReponse
{
    public string ErrorMessage { get; internal set; }

    public StatusCode Status { get; internal set; }
}
