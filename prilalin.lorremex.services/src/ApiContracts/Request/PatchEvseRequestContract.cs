/*
 * Declares no members and is the common base of the EVSE patch request types.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class PatchEvseRequestContract
{
}
