/*
 * Declares no members; PatchOcppSocketRequestContract derives from it.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class PatchSocketRequestContract
{
}
