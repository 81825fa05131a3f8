/*
 * Time window and uint limits that ISocketApiResource.StartSmartTariffSession sends. It has no
 * logic of its own.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class SmartTariffSessionRequestContract
{
    public DateTime Begin { get; set; }
    public DateTime End { get; set; }
    public uint MaxPowerConsumptionInW { get; set; }
    public uint StopChargeTargetEnergyTransfer { get; set; }
}
