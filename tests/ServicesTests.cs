/*
 * Tests for the services layer. They check the AutoMapper setup and how backend chargers map to
 * app models, the PUK check, network supply power limits, and CSV report output. They also cover
 * the token refresh that UserApiResource runs before an API call, and how error responses turn
 * into typed exceptions. The private helpers at the end build unsigned JWTs with a chosen expiry
 * and JSON responses. They also provide an HttpMessageHandler that records requests and answers
 * from a delegate, an OIDC client aimed at that handler, and a dictionary-backed ISecureStorage,
 * so no real network or device storage is touched.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Security.Claims;
using System.Text;
using IdentityModel.Jwk;
using IdentityModel.OidcClient;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.Requests;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.AutoMapper;
using prilalin.lorremex.services.Helpers;
using prilalin.lorremex.services.Resources;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.services.Utils;
using Xunit;

namespace prilalin.lorremex.Tests;

public class ServicesTests
{
    /// <summary>
    /// AssertConfigurationIsValid throws if any destination member of any map has no source or
    /// explicit rule, so a new unmapped property on a DTO fails this test.
    /// </summary>
    [Fact]
    public void MapperConfigurationIsValid()
    {
        var mapper = AutoMapperConfig.BuildMapper();
        mapper.ConfigurationProvider.AssertConfigurationIsValid();
    }

    /// <summary>
    /// The number of sockets picks the app model of a backend charger.
    /// </summary>
    [Theory]
    [InlineData(1, typeof(WallboxDto))]
    [InlineData(2, typeof(UrbanDto))]
    public void EvseContractMapsToTheModelOfItsSocketCount(int sockets, Type expected)
    {
        // Socket i gets serial 23DB07000{i+1} and only socket 0 is primary, so with two sockets
        // the serials are 23DB070001 and 23DB070002, the first equal to the EVSE's own serial.
        var contract = new EvseContract
        {
            Id = "e1", SerialNumber = "23DB070001", EvseName = "Garage", Schedules = new List<ScheduleContract>(),
            Sockets = Enumerable.Range(0, sockets)
                .Select(i => new SocketContract { Id = $"s{i}", SerialNumber = $"23DB07000{i + 1}", OcppId = $"ocpp{i}", IsPrimary = i == 0 })
                .ToList()
        };

        // Mapping to the IWallboxDto interface leaves the mapper to pick the concrete type: one
        // socket gives WallboxDto, two give UrbanDto.
        var mapped = AutoMapperConfig.BuildMapper().Map<IWallboxDto>(contract);

        Assert.IsType(expected, mapped);
        // The tuple compares Id, serial and name in one assertion; the EVSE name lands in
        // WallboxAttribute.WallboxName for both types.
        Assert.Equal(("e1", "23DB070001", "Garage"), (mapped.Id, mapped.SerialNumber, mapped.WallboxAttribute.WallboxName));
        if (mapped is UrbanDto urban)
        {
            // An UrbanDto keeps every socket in the contract's order.
            Assert.Equal(["23DB070001", "23DB070002"], urban.Sockets.Select(s => s.SerialNumber));
        }
        else
        {
            // With a single socket the wallbox takes that socket's OcppId as its own.
            Assert.Equal("ocpp0", mapped.WallboxAttribute.OcppId);
        }
    }

    /// <summary>The charger a page shows is stored back as a wallbox; its Arera and Dpm settings go with it.</summary>
    [Fact]
    public void AnEvseKeepsItsAreraAndDpmWhenMappedBackToAWallbox()
    {
        var evse = new EvseDto
        {
            SerialNumber = "23DB070001", Arera = true, Dpm = true,
            Sockets = [new SocketDto { Id = "s0", SerialNumber = "23DB070001", IsPrimary = true }]
        };

        // The EvseDto sets Arera and Dpm at top level; the assertions below expect both to reach
        // WallboxAttribute.
        var wallbox = AutoMapperConfig.BuildMapper().Map<WallboxDto>(evse);

        Assert.True(wallbox.WallboxAttribute.Arera);
        Assert.True(wallbox.WallboxAttribute.Dpm);
    }

    /// <summary>
    /// PUK = CRC32 of the upper-case serial as 10 decimal digits (expected values from zlib.crc32).
    /// </summary>
    [Theory]
    [InlineData("23DB070001", "2882545376", true)]
    [InlineData("23db070001 ", " 2882545376", true)]
    [InlineData("23DB070002", "0853112666", true)]
    [InlineData("23DB071040", "0000504855", true)]
    [InlineData("23DB070001", "2882545377", false)]
    public void PukMustBeTheCrc32OfTheSerial(string serial, string puk, bool expected)
    {
        // All fourteen dependencies are null, so IsValidPuk must work without any of them. The
        // second data row shows the serial being upper-cased and both values trimmed, and
        // 0000504855 shows leading zeros kept up to ten digits.
        var service = new WallboxService(null, null, null, null, null, null, null, null, null, null, null, null, null, null);

        Assert.Equal(expected, service.IsValidPuk(serial, puk));
    }

    /// <summary>
    /// Single-phase supplies must lie in 2000–15000 inclusive (1999 and 15001 fail). Three-phase
    /// supplies must lie in 4500–150000, and too low and too high give different result codes.
    /// </summary>
    [Theory]
    [InlineData(false, 1999u, ConfigurationTreeValidationResult.SupplyMonophaseGridMinMaxPowerOutOfRange)]
    [InlineData(false, 2000u, ConfigurationTreeValidationResult.Ok)]
    [InlineData(false, 15000u, ConfigurationTreeValidationResult.Ok)]
    [InlineData(false, 15001u, ConfigurationTreeValidationResult.SupplyMonophaseGridMinMaxPowerOutOfRange)]
    [InlineData(true, 4499u, ConfigurationTreeValidationResult.SupplyThreephaseGridMinPowerOutOfRange)]
    [InlineData(true, 4500u, ConfigurationTreeValidationResult.Ok)]
    [InlineData(true, 150000u, ConfigurationTreeValidationResult.Ok)]
    [InlineData(true, 150001u, ConfigurationTreeValidationResult.SupplyThreephaseGridMaxPowerOutOfRangeForCt100)]
    public async Task NetworkSupplyPowerMustBeInItsPhaseRange(bool threePhase, uint power, ConfigurationTreeValidationResult expected)
    {
        var network = new NetworkDto { NetworkAttributeDto = new NetworkAttributeDto { GridIsThreePhase = threePhase, SupplyMaxPower = power } };

        // The service is built with a null dependency, so the range check runs without it.
        Assert.Equal(expected, await new NetworkConfigurationService(null).IsConfigurationValid(network));
    }

    /// <summary>
    /// A token that expires within a minute is refreshed before it is sent.
    /// </summary>
    [Theory]
    [InlineData(-5, false)]
    [InlineData(0.5, false)]
    [InlineData(30, true)]
    public void OnlyAFreshTokenIsValid(double minutesLeft, bool expected)
    {
        // -5 minutes is expired and 0.5 minutes falls inside the refresh margin, so both are
        // invalid; only 30 minutes left passes.
        Assert.Equal(expected, TokenHelper.ValidToken(Jwt(DateTime.UtcNow.AddMinutes(minutesLeft))));
    }

    [Fact]
    public async Task AnExpiredTokenIsRefreshedAndTheNewTokensAreStoredUnderTheirKeys()
    {
        // The replacement token expires in an hour, so it stays valid through the rest of the
        // test.
        var fresh = Jwt(DateTime.UtcNow.AddHours(1));
        string sentRefreshToken = null;
        var identity = new FakeHandler(request =>
        {
            // The refresh request body is form-encoded, so it is split on '&' and the
            // refresh_token value is taken as is; "old-refresh" needs no URL decoding.
            sentRefreshToken = request.Content!.ReadAsStringAsync().Result.Split('&')
                .Single(p => p.StartsWith("refresh_token=")).Substring("refresh_token=".Length);
            // With $$ only double braces interpolate, so the single braces stay literal JSON.
            return Json(HttpStatusCode.OK, $$"""{"access_token":"{{fresh}}","refresh_token":"new-refresh","token_type":"Bearer","expires_in":3600}""");
        });
        // Any API request gets the data/message/errors envelope carrying the user's email.
        var api = new FakeHandler(_ => Json(HttpStatusCode.OK, """{"data":{"email":"user@example.com"},"message":null,"errors":[]}"""));
        var storage = new MemoryStorage();
        // Storing an access token that expired five minutes ago forces the refresh before the user
        // call is sent.
        await storage.SetAsync("AccessToken", Jwt(DateTime.UtcNow.AddMinutes(-5)));
        await storage.SetAsync("RefreshToken", "old-refresh");
        var resource = new UserApiResource(new HttpClient(api) { BaseAddress = new Uri("http://api.test/") }, new FakeOidc(identity), storage);

        var user = await resource.GetUserByEmail("user@example.com", PrivacyComponent.App);

        Assert.Equal("user@example.com", user.Email);
        Assert.Equal("old-refresh", sentRefreshToken);
        // Both new tokens must be written back under the same AccessToken and RefreshToken keys
        // that were read.
        Assert.Equal((fresh, "new-refresh"), (await storage.GetAsync("AccessToken"), await storage.GetAsync("RefreshToken")));
        // Single() also proves the API saw exactly one request, already carrying the new token.
        Assert.Equal($"Bearer {fresh}", api.Requests.Single().Headers.Authorization!.ToString());
    }

    /// <summary>
    /// Conflict falls back to BadRequestException and ServiceUnavailable to
    /// InternalServerErrorException, so statuses without their own exception still throw.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.BadRequest, typeof(BadRequestException), ServiceResponseErrorStatus.NoWallBoxFound)]
    [InlineData(HttpStatusCode.NotFound, typeof(NotFoundException), ServiceResponseErrorStatus.NoUserFound)]
    [InlineData(HttpStatusCode.UnprocessableEntity, typeof(UnprocessableEntityException), ServiceResponseErrorStatus.NoNetworkFound)]
    [InlineData(HttpStatusCode.Conflict, typeof(BadRequestException), ServiceResponseErrorStatus.NoWallBoxFound)]
    [InlineData(HttpStatusCode.ServiceUnavailable, typeof(InternalServerErrorException), ServiceResponseErrorStatus.NoWallBoxFound)]
    public async Task ErrorResponsesBecomeTheirExceptionsWithTheErrorCodes(HttpStatusCode status, Type expected, ServiceResponseErrorStatus code)
    {
        // The body carries two errors: the tested code, then code 6.
        var response = Json(status, $$"""{"data":null,"message":"failed","errors":[{"code":{{(int)code}},"message":"first"},{"code":6,"message":"second"}]}""");

        // ThrowsAnyAsync accepts any ApiException subtype; IsType below pins the exact one.
        var thrown = await Assert.ThrowsAnyAsync<ApiException>(() => ApiUtils.GetResponse<UserContract>(response));

        Assert.IsType(expected, thrown);
        // The exception takes the first error's message, not the envelope's "failed".
        Assert.Equal("first", thrown.Message);
        // Every error code is kept in order, and code 6 comes back as NoRfidsFound.
        Assert.Equal([code, ServiceResponseErrorStatus.NoRfidsFound], thrown.ErrorCodes);
    }

    [Fact]
    public async Task WallboxReportHasAHeaderAndOneLinePerSession()
    {
        // Column names are DTO property names; the header text for each is the name prefixed with
        // "h".
        string[] columns = ["StartDate", "EndDate", "WallboxName", "SerialNumber", "AuthenticationStatusString", "Duration", "ChargeTime", "TotEnergyInKwh"];
        var start = new DateTime(2024, 5, 1, 10, 0, 0);
        // The first session has no EvseName or SerialNumber, so its line must show the name and
        // serial passed to the report. The second keeps its own "Box" and serial. The one-hour
        // span gives a Duration of 01:00:00.
        List<ChargesTransactionDto> sessions =
        [
            new() { StartDate = start, EndDate = start.AddHours(1), TotEnergy = 7400, AuthenticationStatus = AuthenticationStatus.Rfid, AuthenticationStatusString = "Card 1" },
            new() { StartDate = start.AddDays(1), EvseName = "Box", SerialNumber = "23DB070002" }
        ];

        var csv = await new ReportService().GenerateWallboxReportFromRechargeSessions(
            sessions, "Garage", "23DB070001", columns.Select(c => (c, "h" + c)).ToList());

        // Trimming and dropping '\r' lets the check pass with either line ending.
        var lines = Encoding.UTF8.GetString(csv).Trim().Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
        Assert.Equal(string.Join(",", columns.Select(c => "h" + c)), lines[0]);
        Assert.Equal(3, lines.Length);
        Assert.Contains(",Garage,23DB070001,Card 1,01:00:00,", lines[1]);
        Assert.Contains(",Box,23DB070002,", lines[2]);
    }

    /// <summary>
    /// The token has only a sub claim and an expiry and no signing credentials; only its exp
    /// matters to the code under test.
    /// </summary>
    private static string Jwt(DateTime expires) =>
        new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
            claims: [new Claim("sub", "sub-1")], expires: expires));

    private static HttpResponseMessage Json(HttpStatusCode status, string body) =>
        new(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") };

    /// <summary>
    /// Each request is recorded before the delegate answers it synchronously, so tests can inspect
    /// headers after the call.
    /// </summary>
    private sealed class FakeHandler(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
    {
        public List<HttpRequestMessage> Requests { get; } = [];

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests.Add(request);
            return Task.FromResult(answer(request));
        }
    }

    /// <summary>
    /// A client configured as the app's, with the provider given up front and the token endpoint
    /// answered by the handler.
    /// </summary>
    private sealed class FakeOidc(HttpMessageHandler backchannel) : IOidcService
    {
        /// <summary>
        /// Scope includes offline_access, the OpenID Connect scope for refresh tokens. The empty
        /// KeySet and the given endpoints mean the client sends only its token request, which goes
        /// to the backchannel handler.
        /// </summary>
        public OidcClient BuildOidcClient() => new(new OidcClientOptions
        {
            Authority = "http://idp.test",
            ClientId = "app",
            Scope = "offline_access openid",
            RedirectUri = "app://callback",
            BackchannelHandler = backchannel,
            ProviderInformation = new ProviderInformation
            {
                IssuerName = "http://idp.test",
                AuthorizeEndpoint = "http://idp.test/authorize",
                TokenEndpoint = "http://idp.test/token",
                KeySet = new JsonWebKeySet()
            }
        });
    }

    /// <summary>
    /// A key that was never set reads as null through GetValueOrDefault, and SetAsync overwrites an
    /// existing value.
    /// </summary>
    private sealed class MemoryStorage : ISecureStorage
    {
        private readonly Dictionary<string, string> _values = new();

        public Task<string> GetAsync(string key) => Task.FromResult(_values.GetValueOrDefault(key));

        public Task SetAsync(string key, string value)
        {
            _values[key] = value;
            return Task.CompletedTask;
        }

        public bool Remove(string key) => _values.Remove(key);
    }
}
