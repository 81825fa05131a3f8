/*
 * Returned by ISocketApiResource.GetSocketCommandAuthorizations. Start, Stop and Play each hold
 * one value, and each defaults to Nothing.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class SocketCommandAuthorizationsContract
{
    public RemoteCommandAuthorizationContract Start {get;set;}
    public RemoteCommandAuthorizationContract Stop {get;set;}
    public RemoteCommandAuthorizationContract Play {get;set;}
}
