/*
 * Serilog enricher that stamps each log event with device details from MAUI's DeviceInfo: model,
 * manufacturer, name, OS version, idiom and platform.
 */
using Serilog.Core;
using Serilog.Events;

namespace prilalin.lorremex.SerilogEnricher;

public class DeviceInfosEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        // Values are read from DeviceInfo.Current on every event, and AddPropertyIfAbsent never
        // overwrites a property the event already carries.
        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("Model", DeviceInfo.Current.Model));
        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("Manufacturer", DeviceInfo.Current.Manufacturer));
        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("Name", DeviceInfo.Current.Name));
        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("OS Version", DeviceInfo.Current.VersionString));
        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("Idiom", DeviceInfo.Current.Idiom));
        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("Platform", DeviceInfo.Current.Platform));
    }
}
