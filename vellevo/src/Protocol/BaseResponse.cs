/*
 * Base class for decoded replies; each instance starts with a fresh StatusReponse rather than
 * null.
 */
namespace vellevo.Protocol;
public abstract class BaseResponse
{
    public BaseResponse()
    {
        ResponseStatus = new StatusReponse();
    }
    
    public StatusReponse ResponseStatus { get; set; }
    
}
