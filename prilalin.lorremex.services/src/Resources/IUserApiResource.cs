/*
 * User endpoints keyed by email.
 */
namespace prilalin.lorremex.services.Resources;

using ApiContracts;
using ApiContracts.Request;
using common.Requests;

public interface IUserApiResource
{
    /// <summary>
    /// filterRequest defaults to null, and GetUserByEmail defaults to PrivacyComponent.App, so both
    /// methods can be called with the email alone.
    /// </summary>
    Task<IEnumerable<EvseWithNetworkContract>> GetUserEvses(string userEmail, GetUserEvsesFilterRequest filterRequest = null);
    Task<IEnumerable<SocketTokenContract>> LinkDevice(string email, LinkDeviceToUserRequestContract linkDeviceToUserRequestContract);
    Task<UserContract> GetUserByEmail(string email, PrivacyComponent privacyComponent = PrivacyComponent.App);
    Task DeleteUser(string email);
    Task UpdateUser(UpdateUserRequestContract updateUserRequestContract);
    Task<VehicleContract> GetVehicleByEmail(string email);
}
