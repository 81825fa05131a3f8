/*
 * Interactive login, registration, logout, and a silent login that returns a LoginSilentResult
 * instead of a bool.
 */
namespace prilalin.lorremex.services.Services;

using common.Requests;

public interface IAuthService
{
    Task<bool> LoginAsync();
    Task<bool> RegisterAsync(RegistrationRequest registrationRequest);
    Task LogoutAsync();
    Task<LoginSilentResult> LoginSilentAsync();
}
