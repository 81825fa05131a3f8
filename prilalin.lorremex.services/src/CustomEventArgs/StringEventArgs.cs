namespace prilalin.lorremex.services.CustomEventArgs;

/// <summary>
/// Event data that is one string, such as the serial number or network uid that changed.
/// </summary>
public class StringEventArgs : EventArgs
{
    public StringEventArgs(string value)
    {
        Value = value;
    }

    public string Value { get; }
}

/// <summary>
/// A network update, with the reason it happened.
/// </summary>
public class NetworkUpdatedEventArgs : StringEventArgs
{
    public NetworkUpdatedEventArgs(string networkUid, NetworkUpdatedReason reason) : base(networkUid)
    {
        Reason = reason;
    }

    public NetworkUpdatedReason Reason { get; }
}
