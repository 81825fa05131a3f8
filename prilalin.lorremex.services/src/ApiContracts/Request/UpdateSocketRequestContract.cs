/*
 * Mutable request record with three nullable, settable properties, any of which may be left null.
 */
using System;

namespace prilalin.lorremex.services.ApiContracts.Request;

public record UpdateSocketRequestContract()
{
    public string? SerialNumber { get; set; }
    public DateTime? SmartTariffSessionStartUtc0 { get; set; }

    public string? OcppId { get; set; }
}
