/*
 * Reads user claims from the identity token held in secure storage under "IdentityToken", and
 * keeps the selected environment under "StoredEnvironment". ReadJwtToken only decodes the token
 * without validating it, so claims are taken as stored.
 */
using System.IdentityModel.Tokens.Jwt;
using prilalin.lorremex.common.Interfaces;


namespace prilalin.lorremex.services.Helpers
{
    public class SecureStorageHelper : ISecureStorageHelper
    {
        private readonly ISecureStorage _secureStorage;

        public SecureStorageHelper(ISecureStorage secureStorage)
        {
            _secureStorage = secureStorage;
        }

        public async Task<string> GetCurrentUserEmailAsync()
        {
            var jwtToken = await _secureStorage.GetAsync("IdentityToken");
            // ReadJwtToken throws if the stored token is missing or malformed. SingleOrDefault
            // throws if the token holds more than one email claim, and a missing or empty claim
            // throws below.
            var claim = new JwtSecurityTokenHandler()
                .ReadJwtToken(jwtToken)
                .Claims
                .SingleOrDefault(s => s.Type == "email")?.Value;

            if (string.IsNullOrEmpty(claim))
            {
                throw new Exception("Cannot read email from token");
            }

            return claim;
        }

        public async Task<string> GetCurrentUserIdentityIdAsync()
        {
            var jwtToken = await _secureStorage.GetAsync("IdentityToken");
            // Uses the same decoding as the email lookup but reads the sub claim, with the same
            // throwing rules.
            var claim = new JwtSecurityTokenHandler()
                                                .ReadJwtToken(jwtToken)
                                                .Claims
                                                .SingleOrDefault(s => s.Type == "sub")?.Value;

            if (string.IsNullOrEmpty(claim))
            {
                throw new Exception("Cannot read IdentityId from token");
            }
            return claim;
        }

        public async Task<string?> GetEnvironmentAsync()
        {
            return await _secureStorage.GetAsync("StoredEnvironment");
        }

        public async Task SetEnvironmentAsync(string env)
        {
            await _secureStorage.SetAsync("StoredEnvironment", env);
        }

        public async Task<bool> ExistsToken()
        {
            // Only checks that some text is stored; the text is not parsed, so an expired or
            // malformed token still counts as present.
            var jwtToken = await _secureStorage.GetAsync("IdentityToken");
            return !string.IsNullOrEmpty(jwtToken);
        }

    }
}
