/*
 * Holds instantaneous currents per phase. The charging currents are unsigned, while the
 * supply-grid currents are signed and so can be negative.
 */
namespace prilalin.lorremex.common.Dtos
{
    public class CtInfoBoxDto
    {
        public uint ChargingCurrentInstantL1 { get; set; }
        public uint ChargingCurrentInstantL2 { get; set; }
        public uint ChargingCurrentInstantL3 { get; set; }
        public int SupplyGridInstantCurrentL1 { get; set; }
        public int SupplyGridInstantCurrentL2 { get; set; }
        public int SupplyGridInstantCurrentL3 { get; set; }
    }
}
