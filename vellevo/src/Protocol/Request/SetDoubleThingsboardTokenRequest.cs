/*
 * Request holding two Thingsboard tokens, one for each board.
 */
namespace vellevo.Protocol.Request;

public class SetDoubleThingsboardTokenRequest
{
    public string ThingsboardTokenPrimaryBoard { get; set; }

    public string ThingsboardTokenSecondaryBoard { get; set; }
}
