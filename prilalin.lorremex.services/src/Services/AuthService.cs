/*
 * Signs users in through an OIDC client, keeps the access, refresh and identity tokens in secure
 * storage under fixed keys, and then brings the local user record into line and downloads data.
 * Interactive login runs OIDC login, token save, user normalization and download in that order,
 * and removes the tokens again if normalization rejects the user. Silent login starts from the
 * stored tokens: it checks the access token's expiry, uses the connection service to choose
 * between an offline answer and a refresh, and then runs the same normalization and download.
 * Registration creates the identity user remotely before writing a local user and attribute, and
 * logout ends the OIDC session before the tokens are removed.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.repositories;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.OfflineServices;
using prilalin.lorremex.services.Resources;
using IdentityModel.OidcClient;
using prilalin.lorremex.services.Helpers;
using prilalin.lorremex.common.Requests;
using prilalin.lorremex.repositories.Extensions;
using prilalin.lorremex.services.ApiContracts.Request;

namespace prilalin.lorremex.services.Services
{
    public class AuthService : IAuthService
    {
        private readonly IAuthApiResource _authApiResource;
        private readonly IUserRepository _userRepository;
        private readonly IAttributeRepository _attributeRepository;
        private readonly IMapper _mapper;
        private readonly IUserBackgroundService _userBackgroundService;
        private readonly IUserService _userService;
        private readonly IDownloadService _downloadService;
        private readonly IConnectionService _connectionService;
        private readonly IOidcService _oidcService;
        private readonly ISecureStorageHelper _secureStorageHelper;
        private readonly ISecureStorage _secureStorage;

        public AuthService(
            IAuthApiResource authApiResource,
            IUserRepository userRepository,
            IAttributeRepository attributeRepository,
            IMapper mapper,
            IUserBackgroundService userBackgroundService,
            IUserService userService,
            IDownloadService downloadService,
            IConnectionService connectionService,
            IOidcService oidcService,
            ISecureStorage secureStorage)
        {
            _authApiResource = authApiResource;
            _userRepository = userRepository;
            _attributeRepository = attributeRepository;
            _mapper = mapper;
            _userBackgroundService = userBackgroundService;
            _userService = userService;
            _downloadService = downloadService;
            _connectionService = connectionService;
            _oidcService = oidcService;
            _secureStorage = secureStorage;
            // The helper is built here over the same secure storage instance rather than injected,
            // so it reads the values that SaveTokens and DeleteTokens write.
            _secureStorageHelper = new SecureStorageHelper(_secureStorage);
        }

        /// <summary>
        /// Returns false when the login is cancelled, fails with one of the listed platform errors,
        /// or the user is rejected by normalization. Other login errors throw, and true is returned
        /// only after the post-login download finishes.
        /// </summary>
        public async Task<bool> LoginAsync()
        {
            var loginResult = await _oidcService.BuildOidcClient().LoginAsync(new LoginRequest());

            if (loginResult.IsError)
            {
                // Each check is a case-insensitive substring match on the error text. A match ends
                // the attempt quietly with false instead of throwing, so callers can tell these
                // outcomes apart from the failures raised below.
                if (loginResult.Error.Contains("System.Threading.Tasks.TaskCanceledException", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }

                if (loginResult.Error.Contains("Missing authorization code.", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }

                if (loginResult.Error.Contains("Java.Lang.RuntimeException", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }

                if (loginResult.Error.Contains("Foundation.NSErrorException", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }

                // Any error not matched above becomes an AuthenticatonException that carries both
                // the error text and its description.
                throw new AuthenticatonException($"Error: {loginResult.Error}; Description: {loginResult.ErrorDescription}");
            }

            // SingleOrDefault yields null when the claim is absent, so a null id or email is
            // passed on to normalization. It throws if the claim appears more than once.
            var identityId = loginResult.User.Claims.SingleOrDefault(f => f.Type == "sub")?.Value;
            var email = loginResult.User.Claims.SingleOrDefault(f => f.Type == "email")?.Value;

            // The tokens are stored before normalization. If the user is then rejected, they are
            // removed again, so a later LoginSilentAsync finds no tokens and returns Failed.
            await SaveTokens(loginResult.AccessToken, loginResult.RefreshToken, loginResult.IdentityToken);

            if (!await _userBackgroundService.InnerNormalizeUserAsync(identityId, email))
            {
                DeleteTokens();
                return false;
            }

            // The download runs only for an accepted user. Its exceptions reach the caller after
            // the tokens are already saved.
            await _downloadService.DownloadAllAsync(DownloadTrigger.Auth, email);
            return true;
        }

        /// <summary>
        /// The result starts as Failed and is raised only on the paths below. Missing tokens give
        /// Failed, and offline gives Succeeded or Offline depending on expiry. Online, the result
        /// is Succeeded only if the token is valid or refreshed and normalization then accepts the
        /// user.
        /// </summary>
        public async Task<LoginSilentResult> LoginSilentAsync()
        {
            var result = LoginSilentResult.Failed;
            var accessToken = await _secureStorage.GetAsync("AccessToken");
            var refreshToken = await _secureStorage.GetAsync("RefreshToken");
            // If either token is missing or empty, nothing is parsed and the server is not
            // contacted.
            if (string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(refreshToken))
            {
                return result;
            }

            // ReadJwtToken only parses the token and checks no signature, so this compares just
            // the expiry with the current UTC time. It throws if the stored value is not a
            // well-formed JWT. For example, ValidTo 10:00 UTC with the time now 10:05 UTC gives
            // false.
            var validToken = new JwtSecurityTokenHandler().ReadJwtToken(accessToken).ValidTo.ToUniversalTime() > DateTime.Now.ToUniversalTime();
            // When offline there is no refresh, normalization or download. An unexpired token
            // counts as Succeeded, and an expired one as Offline.
            if (_connectionService.IsDisconnected())
            {
                result = validToken ? LoginSilentResult.Succeeded : LoginSilentResult.Offline;
            }
            else
            {
                if (validToken)
                {
                    result = LoginSilentResult.Succeeded;
                }
                else
                {
                    // A failed refresh leaves the result as Failed.
                    if (await TryRefreshTokenAsync(refreshToken))
                    {
                        result = LoginSilentResult.Succeeded;
                    }
                }

                // Online success is only kept if normalization accepts the user. Otherwise it
                // becomes Failed.
                if (result == LoginSilentResult.Succeeded)
                {
                    if (await NormalizeUserAsync())
                    {
                        await _userService.GetCurrentUserEmail();
                    }
                    else
                    {
                        result = LoginSilentResult.Failed;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// On success all three stored tokens are replaced with the refreshed ones. On an error
        /// result nothing is written and false is returned.
        /// </summary>
        private async Task<bool> TryRefreshTokenAsync(string refreshToken)
        {
            var refreshTokenResult = await _oidcService.BuildOidcClient().RefreshTokenAsync(refreshToken);

            if (refreshTokenResult.IsError)
            {
                return false;
            }

            await SaveTokens(refreshTokenResult.AccessToken, refreshTokenResult.RefreshToken, refreshTokenResult.IdentityToken);

            return true;
        }

        /// <summary>
        /// Takes the identity id and email from the secure storage helper rather than from token
        /// claims. It then follows the same normalize-then-download path as LoginAsync, but does
        /// not remove tokens when the user is rejected.
        /// </summary>
        private async Task<bool> NormalizeUserAsync()
        {
            var identityId = await _secureStorageHelper.GetCurrentUserIdentityIdAsync();
            var email = await _secureStorageHelper.GetCurrentUserEmailAsync();

            if (!await _userBackgroundService.InnerNormalizeUserAsync(identityId, email))
            {
                return false;
            }

            await _downloadService.DownloadAllAsync(DownloadTrigger.Auth, email);

            return true;
        }

        /// <summary>
        /// The keys are written in order, so a failure on a later key leaves the earlier ones
        /// already written. Any storage failure is rethrown as a generic Exception with the
        /// original as its inner exception.
        /// </summary>
        private async Task SaveTokens(string accessToken, string refreshToken, string identityToken)
        {
            try
            {
                await _secureStorage.SetAsync("AccessToken", accessToken);
                await _secureStorage.SetAsync("RefreshToken", refreshToken);
                await _secureStorage.SetAsync("IdentityToken", identityToken);
            }
            catch (Exception e)
            {
                throw new Exception("Device does not support secure storage", e);
            }
        }

        /// <summary>
        /// Called after a rejected login and on logout. It removes all three keys that SaveTokens
        /// writes.
        /// </summary>
        private void DeleteTokens()
        {
            _secureStorage.Remove("AccessToken");
            _secureStorage.Remove("RefreshToken");
            _secureStorage.Remove("IdentityToken");
        }

        public async Task<bool> RegisterAsync(RegistrationRequest registrationRequest)
        {
            try
            {
                // Any exception, from the remote call or from the local save, makes the method
                // return false. UserType is cast to the contract enum only when it has a value,
                // and null is sent otherwise.
                var createdUser = await _authApiResource.CreateIdentityUserAsync(new RegisterUserRequestContract(
                    registrationRequest.Email,
                    registrationRequest.Name,
                    registrationRequest.Surname,
                    registrationRequest.Password,
                    registrationRequest.Address,
                    registrationRequest.Cap,
                    registrationRequest.City,
                    registrationRequest.Province,
                    registrationRequest.Telefono,
                    registrationRequest.Country,
                    registrationRequest.PrivacyAccepted,
                    registrationRequest.MarketingAccepted,
                    PrivacyComponentContract.App,
                    registrationRequest.UserType.HasValue ? (UserTypeContract)registrationRequest.UserType : null,
                    vatNumber: registrationRequest.VatNumber
                ));

                // An empty or whitespace identity id counts as a failed registration, and nothing
                // is stored locally.
                if (string.IsNullOrWhiteSpace(createdUser.IdentityId))
                {
                    return false;
                }

                await SaveUserLocally(registrationRequest, createdUser.IdentityId);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The insert comes first because the attribute is built from the id the repository returns
        /// for the new user.
        /// </summary>
        private async Task SaveUserLocally(RegistrationRequest registrationRequest, string userIdentityId)
        {
            var user = _mapper.Map<repositories.Models.User>(registrationRequest);
            user.IdentityId = userIdentityId;
            var userId = await _userRepository.InsertAsync(user);

            var attribute = user.GetAttribute(userId, string.Empty);
            await _attributeRepository.InsertAsync(attribute);
        }

        /// <summary>
        /// The OIDC logout is awaited first. If it throws, DeleteTokens is never reached and the
        /// tokens stay stored.
        /// </summary>
        public async Task LogoutAsync()
        {
            await _oidcService.BuildOidcClient().LogoutAsync();
            DeleteTokens();
        }
    }
}
