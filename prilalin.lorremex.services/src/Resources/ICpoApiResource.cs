/*
 * Lists the CPOs for a device profile name and adds an EVSE to a named CPO.
 */
namespace prilalin.lorremex.services.Resources;

using ApiContracts;
using common.Requests;

public interface ICpoApiResource
{
    Task<IEnumerable<CpoContract>> GetCpos(string deviceProfileName);
    Task AddEvseToCpo(string cpoName, AddEvseToCpoRequestContract evseToCpoRequestContract);
}
