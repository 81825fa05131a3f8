/*
 * Request for a smart tariff session, carrying the network's uid and the battery percentage at the
 * start.
 */
namespace prilalin.lorremex.common.Dtos;
public class SmartTariffSessionRequestDto
{
    public SmartTariffSessionRequestDto(byte initialChargePercentage, string networkUid)
    {
        InitialChargePercentage = initialChargePercentage;
        NetworkUid = networkUid;
    }
    /// <summary>
    /// The constructor leaves this unset, so it stays 0 until assigned.
    /// </summary>
    public long SessionId { get; set; }
    public string NetworkUid { get; set; }
    public byte InitialChargePercentage { get; set; }
}
