/*
 * Serilog enricher that stamps each log event with the app's version and build strings, leaving
 * either alone if the event already has it.
 */
using Serilog.Core;
using Serilog.Events;

namespace prilalin.lorremex.SerilogEnricher;

public class AppVersionInfoEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("Version", AppInfo.Current.VersionString));

        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("Build", AppInfo.Current.BuildString));
    }
}
