using CommunityToolkit.Mvvm.ComponentModel;

// Declared in the common DTO namespace: every view model and view that uses it imports
// prilalin.lorremex.common.Dtos.
namespace prilalin.lorremex.common.Dtos;

/// <summary>
/// Bluetooth connection state of the wallbox shown on the details page, shared by the page and
/// its dashboard and configuration view models. IsConnected and IsConnecting are never both true
/// when set through the Set methods.
/// </summary>
public partial class BleConnectionInfoDto : ObservableObject
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNotConnected))]
    private bool _isConnected;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNotConnected))]
    private bool _isConnecting;

    public bool IsNotConnected => !IsConnected && !IsConnecting;

    public void SetConnecting()
    {
        IsConnected = false;
        IsConnecting = true;
    }

    public void SetConnected()
    {
        IsConnecting = false;
        IsConnected = true;
    }

    public void SetNotConnected()
    {
        IsConnecting = false;
        IsConnected = false;
    }
}
