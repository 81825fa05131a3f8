/*
 * Represents an RFID badge as an observable object: the CommunityToolkit generator turns each
 * annotated field into a property that raises change notifications, and Type is derived from
 * AssociatedUser rather than stored.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace prilalin.lorremex.common.Dtos;

public partial class RfidDto : ObservableObject
{
    [ObservableProperty]
    private string _serialNumber = default!;

    [ObservableProperty]
    private string _name = default!;

    [ObservableProperty]
    private string _createUser = default!;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Type))]
    private string _associatedUser = default!;

    /// <summary>
    /// Null or empty AssociatedUser yields Anonymous, anything else Named.
    /// </summary>
    public RFIDType Type
    {
        get {
            return string.IsNullOrEmpty(AssociatedUser) ? RFIDType.Anonymous : RFIDType.Named;
        }
    }

    public RfidDto()
    {
        
    }
    public RfidDto(string serialNumber)
    {
        SerialNumber = serialNumber;
    }
    public RfidDto(string serialNumber, string name, string createUser, string associatedUser = "")
    {
        SerialNumber = serialNumber;
        Name = name;
        CreateUser = createUser;
        AssociatedUser = associatedUser;
    }

    /// <summary>
    /// Rebuilds through the four-argument constructor, so Type is recomputed from the copied
    /// AssociatedUser.
    /// </summary>
    public RfidDto DeepCopy()
    {
        return new RfidDto(SerialNumber, Name, CreateUser, AssociatedUser);
    }
}
