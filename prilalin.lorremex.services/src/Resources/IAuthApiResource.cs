/*
 * Creates an identity user from a registration request and returns the resulting user contract.
 */
namespace prilalin.lorremex.services.Resources;

using ApiContracts;
using ApiContracts.Request;
public interface IAuthApiResource
{
    Task<UserContract> CreateIdentityUserAsync(RegisterUserRequestContract registerUserRequestContract);
}
