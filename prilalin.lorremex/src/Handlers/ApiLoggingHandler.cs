/*
 * Logs each outgoing HttpClient request and its response through Serilog, then passes the request
 * on to the inner handler unchanged. A body is logged only when it is string content or has a
 * text-like Content-Type. Authorization values on the request are masked before logging. The
 * response entry includes the time the inner handler took.
 */
using System.Diagnostics;
using System.Net.Http.Headers;
using Serilog;

namespace prilalin.lorremex.Handlers;

public class ApiLoggingHandler : DelegatingHandler
{
    /// <summary>
    /// Lowercase fragments matched as substrings of a Content-Type header; any match marks the body
    /// as text to read into the log.
    /// </summary>
    private readonly string[] types = new string[] { "html", "text", "xml", "json", "txt", "x-www-form-urlencoded" };

    public ApiLoggingHandler(HttpMessageHandler innerHandler)
        : base(innerHandler)
    { }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Set to true, so every entry below is written at Debug rather than Verbose level.
        var logDebug = true;

        // Joins scheme, host and path with query, so the port is left out of the logged path.
        var path = request.RequestUri!.Scheme + "://" + request.RequestUri.Host + request.RequestUri.PathAndQuery;

        // && binds tighter than ||, so the body is skipped when there is no content, or when it is
        // not StringContent and neither header set is text-like. Byte content typed
        // application/json still has its body logged.
        if (request.Content == null || request.Content is not StringContent && !(IsTextBasedContentType(request.Headers) || IsTextBasedContentType(request.Content.Headers)))
        {
            if (logDebug)
                Log.Logger.Debug("Api request: {@Path} {@Method} {@Version} {@Headers}",
                    path, request.Method, request.Version, RedactSecrets(request.Headers));
            else
                Log.Logger.Verbose("Api request: {@Path} {@Method} {@Version} {@Headers}",
                    path, request.Method, request.Version, RedactSecrets(request.Headers));
        }
        else
        {
            var content = await request.Content.ReadAsStringAsync();

            if (logDebug)
                Log.Logger.Debug("Api request: {@Path} {@Method} {@Version} {@Headers} {@ContentHeaders} {@Content}",
                    path, request.Method, request.Version, RedactSecrets(request.Headers), request.Content.Headers, content);
            else
                Log.Logger.Verbose("Api request: {@Path} {@Method} {@Version} {@Headers} {@ContentHeaders} {@Content}",
                    path, request.Method, request.Version, RedactSecrets(request.Headers), request.Content.Headers, content);
        }

        // Timing starts after the request is logged, so the duration covers only the inner
        // handler.
        var watch = Stopwatch.StartNew();
        var resp = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        watch.Stop();
        var elapsedMs = watch.ElapsedMilliseconds;

        if (resp.Content == null || resp.Content is not StringContent && !(IsTextBasedContentType(resp.Headers) || IsTextBasedContentType(resp.Content.Headers)))
        {
            if (logDebug)
                Log.Logger.Debug("Api response: {@Duration} {@Path} {@Version} {@StatusCode} {@ReasonPhrase}, {@Headers}",
                    $"{elapsedMs} ms",
                    path, resp.Version, resp.StatusCode, resp.ReasonPhrase, resp.Headers);
            else
                Log.Logger.Verbose("Api response: {@Duration} {@Path} {@Version} {@StatusCode} {@ReasonPhrase}, {@Headers}",
                    $"{elapsedMs} ms",
                    path, resp.Version, resp.StatusCode, resp.ReasonPhrase, resp.Headers);
        }
        else
        {
            var content = await resp.Content.ReadAsStringAsync();

            if (logDebug)
                Log.Logger.Debug("Api response: {@Duration} {@Path} {@Version} {@StatusCode} {@ReasonPhrase}, {@Headers} {@ContentHeaders} {@Content}",
                    $"{elapsedMs} ms",
                    path, resp.Version, resp.StatusCode, resp.ReasonPhrase, resp.Headers, resp.Content.Headers, content);
            else
                Log.Logger.Verbose("Api response: {@Duration} {@Path} {@Version} {@StatusCode} {@ReasonPhrase}, {@Headers} {@ContentHeaders} {@Content}",
                    $"{elapsedMs} ms",
                    path, resp.Version, resp.StatusCode, resp.ReasonPhrase, resp.Headers, resp.Content.Headers, content);
        }

        return resp;
    }

    /// <summary>
    /// Returns false when there is no Content-Type header. Otherwise it joins and lowercases the
    /// values, so "Application/Problem+JSON; charset=utf-8" matches "json".
    /// </summary>
    private bool IsTextBasedContentType(HttpHeaders headers)
    {
        if (!headers.TryGetValues("Content-Type", out var values))
            return false;

        var header = string.Join(" ", values).ToLowerInvariant();

        return types.Any(t => header.Contains(t));
    }

    /// <summary>
    /// Copies every header pair into a new list and replaces the values of Authorization, matched
    /// case-insensitively, with a single "***". The original collection is left unchanged.
    /// </summary>
    private static List<KeyValuePair<string, IEnumerable<string>>> RedactSecrets(HttpHeaders headers)
    {
        return headers.Select(h => string.Equals(h.Key, "Authorization", StringComparison.OrdinalIgnoreCase)
            ? new KeyValuePair<string, IEnumerable<string>>(h.Key, new[] { "***" })
            : h).ToList();
    }
}
