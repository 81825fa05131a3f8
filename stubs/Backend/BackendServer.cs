// Stand-in for the product's backend web API and OIDC identity server (not served here): starts both on one
// loopback Kestrel listener, either from Program.Main or in-process from another program (the host):
//   await using var backend = await BackendServer.StartAsync(0);   // 0 = a free port
//   backend.BaseAddress  -> "http://127.0.0.1:<port>/"          (WebApiBaseAddress)
//   backend.Authority    -> "http://127.0.0.1:<port>/identity"  (IdentityAuthorityUrl)
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Backend;

public sealed class BackendServer : IAsyncDisposable
{
    public WebApplication App { get; private init; }
    public Store Store { get; private init; }
    public Identity Identity { get; private init; }

    /// <summary>API base address, ending in "/" (the app's resources call relative "v3/..." paths).</summary>
    public string BaseAddress { get; private set; }

    /// <summary>OIDC authority: discovery is at Authority + "/.well-known/openid-configuration".</summary>
    public string Authority => BaseAddress + "identity";

    /// <summary>What GET v3/serverConfigurations/isOnline answers.</summary>
    public bool Online { get; set; } = true;

    /// <summary>Every request received, as "METHOD /path?query body", oldest first.</summary>
    public ConcurrentQueue<string> Received { get; } = new();

    public static Task<BackendServer> StartAsync(int port, string seedPath = null) =>
        StartAsync($"http://127.0.0.1:{port}", seedPath);

    public static async Task<BackendServer> StartAsync(string url, string seedPath = null, bool logRequests = false)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            ContentRootPath = AppContext.BaseDirectory,
            ApplicationName = typeof(BackendServer).Assembly.GetName().Name
        });
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        var app = builder.Build();
        var store = Store.Load(ReadSeed(seedPath));
        var server = new BackendServer { App = app, Store = store, Identity = new Identity(store) };

        app.Use(async (c, next) =>
        {
            // Routes are declared without trailing slashes; the app calls some of them with one.
            var path = c.Request.Path.Value ?? "/";
            if (path.Length > 1 && path.EndsWith('/')) c.Request.Path = path.TrimEnd('/');
            string body = null;
            if (c.Request.ContentLength > 0 || c.Request.Headers.TransferEncoding.Count > 0)
            {
                c.Request.EnableBuffering();
                body = await new StreamReader(c.Request.Body, leaveOpen: true).ReadToEndAsync();
                c.Request.Body.Position = 0;
            }
            c.Items["body"] = body;
            server.Received.Enqueue($"{c.Request.Method} {path}{c.Request.QueryString} {body}".TrimEnd());
            await next();
            if (logRequests) Console.WriteLine($"{c.Request.Method} {path}{c.Request.QueryString} -> {c.Response.StatusCode}");
        });
        app.UseRouting();
        server.Identity.Map(app);
        Api.Map(app, server);

        await app.StartAsync();
        server.BaseAddress = app.Urls.First().TrimEnd('/') + "/";
        return server;
    }

    /// <summary>A signed access token for a seeded or registered user (default: the identity user), for tests.</summary>
    public string CreateAccessToken(string email = null) =>
        Identity.AccessToken(email ?? Store.Settings.S("identityUser"), "YOUR_CLIENT_ID", "openid email profile offline_access prilalin.api", Authority);

    public async ValueTask DisposeAsync()
    {
        await App.StopAsync();
        await App.DisposeAsync();
    }

    // The seed asked for (else the file named by env BACKEND_SEED), else seed.json beside the assembly (copied to output), else the copy embedded in it.
    static string ReadSeed(string seedPath)
    {
        seedPath ??= Environment.GetEnvironmentVariable("BACKEND_SEED");
        var path = seedPath ?? Path.Combine(Path.GetDirectoryName(typeof(BackendServer).Assembly.Location) ?? AppContext.BaseDirectory, "seed.json");
        if (File.Exists(path)) return File.ReadAllText(path);
        if (seedPath != null) throw new FileNotFoundException("Seed file not found", seedPath);
        using var stream = typeof(BackendServer).Assembly.GetManifestResourceStream("Backend.seed.json");
        return new StreamReader(stream!).ReadToEnd();
    }
}

/// <summary>One API request: route values, the raw query read without '+' decoding (values are sent unencoded), the JSON body and the signed-in email.</summary>
public sealed class Req
{
    public readonly HttpContext Http;
    public readonly JsonNode Body;
    public string User;
    readonly List<KeyValuePair<string, string>> query = new();

    public Req(HttpContext c)
    {
        Http = c;
        var text = c.Items["body"] as string;
        try { Body = string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text); }
        catch (JsonException) { Body = null; }
        foreach (var part in (c.Request.QueryString.Value ?? "").TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var i = part.IndexOf('=');
            query.Add(new(Uri.UnescapeDataString(i < 0 ? part : part[..i]), Uri.UnescapeDataString(i < 0 ? "" : part[(i + 1)..])));
        }
    }

    public string this[string routeKey] => Http.GetRouteValue(routeKey)?.ToString();

    /// <summary>Every non-empty value of a query parameter; names match case-insensitively (the app sends "Users" and "users").</summary>
    public List<string> Qs(string name) =>
        query.Where(p => p.Key.Equals(name, StringComparison.OrdinalIgnoreCase) && p.Value != "").Select(p => p.Value).ToList();

    public string Q(string name) => Qs(name).FirstOrDefault();
    public bool? QBool(string name) => bool.TryParse(Q(name), out var b) ? b : null;
    public long QLong(string name, long fallback) => long.TryParse(Q(name), out var v) ? v : fallback;
    public double QDouble(string name) => double.TryParse(Q(name), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;
}

/// <summary>JSON helpers over System.Text.Json.Nodes, used for every stored entity.</summary>
public static class J
{
    public static readonly StringComparer Ci = StringComparer.OrdinalIgnoreCase;

    static JsonValue V(JsonNode n, string k) => n is JsonObject o ? o[k] as JsonValue : null;
    public static string S(this JsonNode n, string k) => V(n, k) is { } v && v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : null;
    public static double D(this JsonNode n, string k) =>
        V(n, k) is { } v && v.GetValueKind() == JsonValueKind.Number ? double.Parse(v.ToJsonString(), CultureInfo.InvariantCulture) : 0;
    public static long L(this JsonNode n, string k) => (long)D(n, k);
    public static bool B(this JsonNode n, string k) => V(n, k)?.GetValueKind() == JsonValueKind.True;
    public static bool Has(this JsonNode n, string k) => n is JsonObject o && o[k] != null;
    public static JsonArray A(this JsonNode n, string k) => n is JsonObject o && o[k] is JsonArray a ? a : new JsonArray();
    public static List<string> Strs(this JsonNode n, string k) => A(n, k).Select(x => x is JsonValue v && v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : null).Where(x => x != null).ToList();
    public static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    /// <summary>The array stored under k, created when missing, for in-place edits.</summary>
    public static JsonArray Arr(JsonObject o, string k) => o[k] as JsonArray ?? (JsonArray)(o[k] = new JsonArray());

    public static void RemoveStr(JsonArray a, string value)
    {
        for (var i = a.Count - 1; i >= 0; i--)
            if (a[i] is JsonValue v && Eq(v.ToString(), value)) a.RemoveAt(i);
    }

    public static JsonArray ToJsonArray(this IEnumerable<JsonNode> nodes) => new(nodes.ToArray());

    /// <summary>Copies the non-null properties of body onto target (renamed where asked); "sockets" are merged per serialNumber.</summary>
    public static JsonObject Merge(JsonObject target, JsonNode body, IDictionary<string, string> rename = null, params string[] skip)
    {
        if (body is not JsonObject src) return target;
        foreach (var (key, value) in src)
        {
            var name = rename != null && rename.TryGetValue(key, out var r) ? r : key;
            if (value == null || skip.Contains(name)) continue;
            if (name == "sockets" && target["sockets"] is JsonArray mine && value is JsonArray theirs)
            {
                foreach (var s in theirs.OfType<JsonObject>())
                    if (mine.OfType<JsonObject>().FirstOrDefault(m => Eq(m.S("serialNumber"), s.S("serialNumber"))) is { } m)
                        Merge(m, s, null, "serialNumber");
                continue;
            }
            target[name] = value.DeepClone();
        }
        return target;
    }

    /// <summary>A copy without the internal "_..." properties, at any depth: what goes on the wire.</summary>
    public static JsonObject Out(JsonObject o) => (JsonObject)Strip(o.DeepClone());

    static JsonNode Strip(JsonNode n)
    {
        if (n is JsonObject o)
            foreach (var key in o.Select(p => p.Key).ToList())
                if (key.StartsWith('_')) o.Remove(key);
                else Strip(o[key]);
        else if (n is JsonArray a)
            foreach (var x in a) Strip(x);
        return n;
    }

    /// <summary>UTC now in whole seconds, so that ISO dates (seconds) and Unix ms of one instant agree.</summary>
    public static DateTime Now
    {
        get
        {
            var t = DateTime.UtcNow;
            return t.AddTicks(-(t.Ticks % TimeSpan.TicksPerSecond));
        }
    }
    public static long Ms(DateTime utc) => new DateTimeOffset(utc, TimeSpan.Zero).ToUnixTimeMilliseconds();
    public static DateTime FromMs(long ms) => DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime;
    public static string Iso(DateTime utc) => utc.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
    public static string Span(TimeSpan t) => TimeSpan.FromSeconds(Math.Max(0, Math.Round(t.TotalSeconds))).ToString("c");

    /// <summary>The {data, message, errors} envelope the app reads (camelCase, enums as integers).</summary>
    public static IResult Ok(JsonNode data, int status = 200) => Envelope(status, data, "OK", new JsonArray());

    public static IResult Err(int status, int code, string message) =>
        Envelope(status, null, message, new JsonArray(new JsonObject { ["code"] = code, ["message"] = message }));

    static readonly JsonSerializerOptions Wire = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static IResult Json(JsonNode body, int status = 200) => Results.Text(body.ToJsonString(Wire), "application/json", Encoding.UTF8, status);

    static IResult Envelope(int status, JsonNode data, string message, JsonArray errors) =>
        Json(new JsonObject { ["data"] = data?.DeepClone(), ["message"] = message, ["errors"] = errors }, status);
}
