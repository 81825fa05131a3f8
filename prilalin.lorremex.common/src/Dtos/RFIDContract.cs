using System;

namespace prilalin.lorremex.common.Dtos;

public class RFIDContract
{
    public string SerialNumber { get; set; }
    public string Name { get; set; }
    public string CreateUser { get; set; }
    /// <summary>
    /// AssociatedUser is not mandatory
    /// if empty then we want to create a Anonymous
    /// otherwise we create a Named
    /// </summary>
    public string AssociatedUser { get; set; }
    /// <summary>
    /// default! leaves the enum's zero value, and nothing here ties Type to AssociatedUser.
    /// </summary>
    public RFIDType Type { get; set; } = default!;
    public string[] Evses { get; set; }
}
