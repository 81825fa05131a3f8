/*
 * Wraps the remote user endpoints over the base class's HTTP helpers. Reads are decoded with
 * ApiUtils.GetResponse and writes are checked with ApiUtils.AssertResponseIsSuccess. Request
 * bodies come from ApiUtils.CreateRequest and are disposed by using once the call finishes.
 */
using prilalin.lorremex.common.Requests;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.ApiContracts.Request;
using prilalin.lorremex.services.Utils;
using System.Net.Http;
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Resources
{
    public class UserApiResource : BaseApiResource, IUserApiResource
    {
        public UserApiResource(HttpClient httpClient, Services.IOidcService oidcService, common.Interfaces.ISecureStorage secureStorage) : base(httpClient, oidcService, secureStorage)
        {
        }

        public async Task<UserContract> GetUserByEmail(string email, PrivacyComponent privacyComponent)
        {
            // The app name sent is the enum member name from ToString, for example "Prilalin", not
            // its numeric value.
            return await ApiUtils.GetResponse<UserContract>(await GetAsync($"v3/users/{email}?appName={privacyComponent.ToString()}"));
        }

        public async Task DeleteUser(string email)
        {
            await ApiUtils.AssertResponseIsSuccess(await DeleteAsync($"v3/users/{email}"));
        }

        public async Task UpdateUser(UpdateUserRequestContract updateUserRequestContract)
        {
            // The target user is taken from the contract's Email, so it must be set for the path
            // to name the right user.
            using var content = ApiUtils.CreateRequest(updateUserRequestContract);

            await ApiUtils.AssertResponseIsSuccess(await PutAsync($"v3/users/{updateUserRequestContract.Email}", content));
        }

        public async Task<IEnumerable<SocketTokenContract>> LinkDevice(string email, LinkDeviceToUserRequestContract linkDeviceToUserRequestContract)
        {
            using var content = ApiUtils.CreateRequest(linkDeviceToUserRequestContract);

            return await ApiUtils.GetResponse<IEnumerable<SocketTokenContract>>(await PostAsync($"v3/users/{email}/evses", content, true));
        }

        public async Task<VehicleContract> GetVehicleByEmail(string email)
        {
            return await ApiUtils.GetResponse<VehicleContract>(await GetAsync($"v3/users/{email}/vehicle"));
        }

        /// <summary>
        /// With a null filter the URL is just v3/users/{email}/evses? and every filter is skipped.
        /// Each set filter appends key=value&amp;. For serial numbers A and B and a status whose
        /// numeric value is 2, the URL becomes
        /// ...evses?SerialNumbers=A&amp;SerialNumbers=B&amp;Status=2&amp;.
        /// </summary>
        public async Task<IEnumerable<EvseWithNetworkContract>> GetUserEvses(string userEmail, GetUserEvsesFilterRequest filterRequest = null)
        {
            var getUserEvseUrl = $"v3/users/{userEmail}/evses?";
            foreach (var serialNumber in filterRequest?.SerialNumbers ?? Array.Empty<string>())
                getUserEvseUrl += $"SerialNumbers={serialNumber}&";

            if (filterRequest?.Status is not null)
            {
                // Status is sent as the enum's integer value, not its name, unlike the app name in
                // GetUserByEmail.
                getUserEvseUrl += $"{nameof(GetUserEvsesFilterRequest.Status)}={(int)filterRequest.Status.Value}&";
            }

            // Null, empty or whitespace-only names are left out entirely.
            if (!string.IsNullOrWhiteSpace(filterRequest?.DeviceProfileName))
            {
                getUserEvseUrl += $"DeviceProfileName={filterRequest.DeviceProfileName}&";
            }

            if (!string.IsNullOrWhiteSpace(filterRequest?.NetworkName))
            {
                getUserEvseUrl += $"NetworkName={filterRequest.NetworkName}&";
            }

            if (filterRequest?.WifiEnabled is not null)
            {
                // WifiEnabled is interpolated as True or False.
                getUserEvseUrl += $"{nameof(GetUserEvsesFilterRequest.WifiEnabled)}={filterRequest.WifiEnabled}&";
            }

            using var content = ApiUtils.CreateRequest(filterRequest);
            return await ApiUtils.GetResponse<IEnumerable<EvseWithNetworkContract>>(await GetAsync(getUserEvseUrl));
        }
    }
}
