namespace prilalin.lorremex.Localizations;

/// <summary>
/// Names of the AppResources keys that App reads; each constant's value is its own name.
/// </summary>
public static class ResourceKeys
{
    public const string BleMustBeActive = nameof(BleMustBeActive);
    public const string Error = nameof(Error);
    public const string InternetRequired = nameof(InternetRequired);
    public const string Ok = nameof(Ok);
    public const string OrchestratorError = nameof(OrchestratorError);
    public const string OrchestratorErrorMessage = nameof(OrchestratorErrorMessage);
    public const string PermissionDenied = nameof(PermissionDenied);
    public const string ServerOffline = nameof(ServerOffline);
    public const string ServerOfflineDetails = nameof(ServerOfflineDetails);
    public const string TryAgainLater = nameof(TryAgainLater);
    public const string Warning = nameof(Warning);
}
