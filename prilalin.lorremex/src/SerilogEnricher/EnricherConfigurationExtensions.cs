/*
 * Extension methods that let a Serilog configuration chain the project's enrichers, as in
 * Enrich.WithDeviceInfos(); each throws ArgumentNullException on a null enrichment configuration
 * and returns the LoggerConfiguration for further calls.
 */
using Serilog;
using prilalin.lorremex.services.Helpers;

namespace prilalin.lorremex.SerilogEnricher;

public static class EnricherConfigurationExtensions
{
    public static LoggerConfiguration WithAppVersionInfos(this Serilog.Configuration.LoggerEnrichmentConfiguration enrichment)
    {
        if (enrichment == null) throw new ArgumentNullException(nameof(enrichment));
        return enrichment.With<AppVersionInfoEnricher>();
    }
    
    public static LoggerConfiguration WithDeviceInfos(this Serilog.Configuration.LoggerEnrichmentConfiguration enrichment)
    {
        if (enrichment == null) throw new ArgumentNullException(nameof(enrichment));
        return enrichment.With<DeviceInfosEnricher>();
    }
    
    public static LoggerConfiguration WithSessionId(this Serilog.Configuration.LoggerEnrichmentConfiguration enrichment)
    {
        if (enrichment == null) throw new ArgumentNullException(nameof(enrichment));
        // With<T>() creates one enricher instance for this logger, so every event it writes
        // carries the same session id.
        return enrichment.With<SessionIdEnricher>();
    }
    
    public static LoggerConfiguration WithUserInfos(this Serilog.Configuration.LoggerEnrichmentConfiguration enrichment, ISecureStorageHelper helper)
    {
        if (enrichment == null) throw new ArgumentNullException(nameof(enrichment));
        // Unlike the others, this enricher needs a storage helper, so the instance is built here.
        return enrichment.With(new UserInfosEnricher(helper));
    }
}
