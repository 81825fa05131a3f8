namespace prilalin.lorremex.services.ApiContracts;

/// <summary>
/// Body of the request that assigns a wallbox to a charge point operator.
/// </summary>
public class AddEvseToCpoRequestContract
{
    public string SerialNumber { get; set; }
}

/// <summary>
/// Body of the request that enables wallboxes for an RFID card.
/// </summary>
public class AddEvseToRfidRequestContract
{
    public IEnumerable<string> EvseSerialNumbers { get; set; }
}
