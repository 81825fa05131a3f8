namespace prilalin.lorremex.Localizations;

/// <summary>
/// Names of the AppResources keys that the telemetry chart and the advanced configuration read;
/// each constant's value is its own name.
/// </summary>
public static class LocalizationKeys
{
    public const string AppPortal = nameof(AppPortal);
    public const string CurrentDeliveryTrend = nameof(CurrentDeliveryTrend);
    public const string DisconnectCable = nameof(DisconnectCable);
    public const string DisconnectCableMaster = nameof(DisconnectCableMaster);
    public const string FreeCharging = nameof(FreeCharging);
    public const string NA = nameof(NA);
    public const string Ok = nameof(Ok);
    public const string OnlineToUpdate = nameof(OnlineToUpdate);
    public const string SessionData = nameof(SessionData);
    public const string TryAgainLater = nameof(TryAgainLater);
    public const string Warning = nameof(Warning);
}
