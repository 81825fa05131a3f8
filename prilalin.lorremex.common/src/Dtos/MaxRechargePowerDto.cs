namespace prilalin.lorremex.common.Dtos;

public class MaxRechargePowerDto {
    /// <summary>
    /// Typed double, so fractional power values are kept despite the name.
    /// </summary>
    public double MaxPowerInt { get; set; }
    public string MaxPowerString { get; set; }
    
    public MaxRechargePowerDto() {}
}
