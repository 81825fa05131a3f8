// Stand-in for the product's OIDC identity server (not served here), under /identity: discovery, authorize
// (signs a user in without a form and redirects to redirect_uri with code and state), token (authorization code
// with PKCE, and refresh_token, which may be used again and again), userinfo, JWKS and end-session.
// Tokens are HS256 JWTs signed with settings.signingKey from seed.json. The app's OidcClient (004 OidcService:
// no IdentityTokenValidator set) reads the id_token without checking its signature, so the JWKS is empty.
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using static Backend.J;

namespace Backend;

public sealed class Identity
{
    readonly Store st;
    readonly byte[] key;
    readonly long lifetime;
    readonly ConcurrentDictionary<string, JsonObject> codes = new();

    public Identity(Store store)
    {
        st = store;
        key = Encoding.UTF8.GetBytes(st.Settings.S("signingKey") ?? Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)));
        lifetime = st.Settings.L("accessTokenLifetimeSeconds") is > 0 and var seconds ? seconds : 3600;
    }

    static string Issuer(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}{c.Request.PathBase}/identity";
    static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    static IResult Error(string error, string description) => Json(new JsonObject { ["error"] = error, ["error_description"] = description }, 400);

    static string Append(string url, params string[] pairs)
    {
        var query = string.Join("&", pairs.Chunk(2).Where(p => !string.IsNullOrEmpty(p[1])).Select(p => p[0] + "=" + Uri.EscapeDataString(p[1])));
        return url + (url.Contains('?') ? "&" : "?") + query;
    }

    public void Map(WebApplication app)
    {
        app.MapGet("/identity/.well-known/openid-configuration", (HttpContext c) =>
        {
            var i = Issuer(c);
            return Json(new JsonObject
            {
                ["issuer"] = i, ["authorization_endpoint"] = i + "/connect/authorize", ["token_endpoint"] = i + "/connect/token",
                ["userinfo_endpoint"] = i + "/connect/userinfo", ["end_session_endpoint"] = i + "/connect/endsession",
                ["jwks_uri"] = i + "/.well-known/openid-configuration/jwks",
                ["scopes_supported"] = new JsonArray("openid", "profile", "email", "offline_access", "prilalin.api"),
                ["response_types_supported"] = new JsonArray("code"), ["grant_types_supported"] = new JsonArray("authorization_code", "refresh_token"),
                ["code_challenge_methods_supported"] = new JsonArray("S256", "plain"), ["subject_types_supported"] = new JsonArray("public"),
                ["id_token_signing_alg_values_supported"] = new JsonArray("HS256"), ["token_endpoint_auth_methods_supported"] = new JsonArray("none", "client_secret_post"),
                ["claims_supported"] = new JsonArray("sub", "email", "name")
            });
        });
        app.MapGet("/identity/.well-known/openid-configuration/jwks", () => Json(new JsonObject { ["keys"] = new JsonArray() }));
        app.MapGet("/identity/connect/authorize", Authorize);
        app.MapPost("/identity/connect/token", (Func<HttpContext, Task<IResult>>)Token);
        app.MapMethods("/identity/connect/userinfo", new[] { "GET", "POST" }, UserInfo);
        app.MapGet("/identity/connect/endsession", (HttpContext c) =>
        {
            var back = c.Request.Query["post_logout_redirect_uri"].ToString();
            return back == "" ? Results.Text("Signed out") : Results.Redirect(Append(back, "state", c.Request.Query["state"].ToString()));
        });
    }

    // Signs in the user named by login_hint, else settings.identityUser, without showing a form.
    IResult Authorize(HttpContext c)
    {
        var q = c.Request.Query;
        string redirect = q["redirect_uri"], clientId = q["client_id"], state = q["state"], scope = q["scope"];
        // Any client_id and redirect_uri are accepted here without checking them against a client
        // registration, whereas an OpenID Connect provider redirects only to a redirect_uri
        // registered for that client.
        if (string.IsNullOrEmpty(redirect) || string.IsNullOrEmpty(clientId)) return Results.BadRequest("client_id and redirect_uri are required");
        if (q["response_type"] != "code") return Results.Redirect(Append(redirect, "error", "unsupported_response_type", "state", state));
        JsonObject user;
        lock (st) user = st.Users.GetValueOrDefault(q["login_hint"].ToString()) ?? st.Users.GetValueOrDefault(st.Settings.S("identityUser") ?? "") ?? st.Users.Values.FirstOrDefault();
        if (user == null) return Results.Redirect(Append(redirect, "error", "access_denied", "state", state));
        var code = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));
        codes[code] = new JsonObject
        {
            ["client_id"] = clientId, ["redirect_uri"] = redirect, ["challenge"] = q["code_challenge"].ToString(), ["method"] = q["code_challenge_method"].ToString(),
            ["nonce"] = q["nonce"].ToString(), ["scope"] = scope, ["email"] = user.S("email"), ["expires"] = Now + 300
        };
        return Results.Redirect(Append(redirect, "code", code, "scope", scope, "state", state));
    }

    async Task<IResult> Token(HttpContext c)
    {
        if (!c.Request.HasFormContentType) return Error("invalid_request", "Form body expected");
        var form = await c.Request.ReadFormAsync();
        string F(string k) => form.TryGetValue(k, out var v) ? v.ToString() : null;
        var clientId = F("client_id");
        JsonObject grant;
        string refresh;
        switch (F("grant_type"))
        {
            case "authorization_code":
                if (F("code") is not { } code || !codes.TryRemove(code, out grant) || grant.L("expires") < Now) return Error("invalid_grant", "Unknown, used or expired code");
                if (grant.S("client_id") != clientId || grant.S("redirect_uri") != F("redirect_uri")) return Error("invalid_grant", "client_id or redirect_uri does not match the authorize request");
                if (grant.S("challenge") is { Length: > 0 } challenge && !Pkce(F("code_verifier"), challenge, grant.S("method"))) return Error("invalid_grant", "PKCE code_verifier does not match");
                refresh = Sign(new JsonObject { ["token_use"] = "refresh", ["email"] = grant.S("email"), ["client_id"] = clientId, ["scope"] = grant.S("scope"), ["iat"] = Now });
                break;
            case "refresh_token":
                // No rotation and no single use: the app keeps sending the first refresh token (BaseApiResource).
                refresh = F("refresh_token");
                grant = Read(refresh, "refresh");
                if (grant == null || clientId != null && grant.S("client_id") != clientId) return Error("invalid_grant", "Unknown refresh token");
                clientId = grant.S("client_id");
                break;
            default:
                return Error("unsupported_grant_type", "Only authorization_code and refresh_token are supported");
        }
        JsonObject user;
        lock (st) user = st.Users.GetValueOrDefault(grant.S("email") ?? "");
        if (user == null) return Error("invalid_grant", "The user no longer exists");
        var scope = grant.S("scope") ?? "";
        var issuer = Issuer(c);
        var response = new JsonObject
        {
            ["access_token"] = AccessToken(user.S("email"), clientId, scope, issuer),
            ["id_token"] = Sign(Claims(user, "id", clientId, issuer, grant.S("nonce"))),
            ["token_type"] = "Bearer", ["expires_in"] = lifetime, ["scope"] = scope
        };
        if (scope.Split(' ').Contains("offline_access")) response["refresh_token"] = refresh;
        return Json(response);
    }

    IResult UserInfo(HttpContext c)
    {
        JsonObject user = null;
        lock (st)
            if (UserOf(c) is { } email) user = st.Users.GetValueOrDefault(email);
        if (user == null) return Results.Unauthorized();
        var info = new JsonObject { ["sub"] = user.S("identityId"), ["email"] = user.S("email") };
        if (FullName(user) is { Length: > 0 } name) info["name"] = name;
        return Json(info);
    }

    static string FullName(JsonObject user) => $"{user.S("name")} {user.S("surname")}".Trim();

    static bool Pkce(string verifier, string challenge, string method) =>
        verifier != null && (method == "plain" ? verifier == challenge : Base64Url.EncodeToString(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))) == challenge);

    JsonObject Claims(JsonObject user, string use, string clientId, string issuer, string nonce = null)
    {
        var now = Now;
        var claims = new JsonObject
        {
            ["iss"] = issuer, ["sub"] = user.S("identityId"), ["email"] = user.S("email"), ["aud"] = clientId, ["iat"] = now, ["nbf"] = now,
            ["exp"] = now + lifetime, ["auth_time"] = now, ["token_use"] = use
        };
        if (FullName(user) is { Length: > 0 } name) claims["name"] = name;
        if (!string.IsNullOrEmpty(nonce)) claims["nonce"] = nonce;
        return claims;
    }

    /// <summary>A signed access token (JWT with sub, email, exp, iss, aud, iat) for a known user.</summary>
    public string AccessToken(string email, string clientId, string scope, string issuer)
    {
        JsonObject user;
        lock (st) user = st.Users.GetValueOrDefault(email ?? "") ?? throw new ArgumentException($"Unknown user {email}");
        var claims = Claims(user, "access", clientId, issuer);
        claims["scope"] = scope;
        return Sign(claims);
    }

    /// <summary>The email of the caller's valid bearer access token, or null.</summary>
    public string UserOf(HttpContext c)
    {
        var header = c.Request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? Read(header[7..].Trim(), "access")?.S("email") : null;
    }

    string Sign(JsonObject payload)
    {
        var unsigned = Base64Url.EncodeToString("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"u8) + "." + Base64Url.EncodeToString(Encoding.UTF8.GetBytes(payload.ToJsonString()));
        return unsigned + "." + Base64Url.EncodeToString(HMACSHA256.HashData(key, Encoding.ASCII.GetBytes(unsigned)));
    }

    JsonObject Read(string token, string use)
    {
        var parts = token?.Split('.');
        if (parts is not { Length: 3 }) return null;
        var expected = Base64Url.EncodeToString(HMACSHA256.HashData(key, Encoding.ASCII.GetBytes(parts[0] + "." + parts[1])));
        if (!CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(expected), Encoding.ASCII.GetBytes(parts[2]))) return null;
        try
        {
            var payload = JsonNode.Parse(Base64Url.DecodeFromChars(parts[1])) as JsonObject;
            return payload?.S("token_use") == use && (!payload.Has("exp") || payload.L("exp") > Now) ? payload : null;
        }
        catch (Exception) { return null; }
    }
}
