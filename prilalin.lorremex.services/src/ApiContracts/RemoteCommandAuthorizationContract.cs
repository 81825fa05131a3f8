/*
 * Per-command authorization values. Nothing is 0, so it is the default for an unset field.
 */
namespace prilalin.lorremex.services.ApiContracts;

public enum RemoteCommandAuthorizationContract
{
    Nothing,
    StartCharge,
    StopCharge,
    PlayCharge
}
