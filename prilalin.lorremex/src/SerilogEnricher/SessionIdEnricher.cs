/*
 * Serilog enricher tagging every event with one Guid created when the enricher is constructed,
 * tying a session's logs together.
 */
using Serilog.Core;
using Serilog.Events;

namespace prilalin.lorremex.SerilogEnricher;

public class SessionIdEnricher : ILogEventEnricher
{
    private readonly Guid sessionId = Guid.NewGuid();

    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("SessionId", sessionId));
    }
}
