namespace prilalin.lorremex.Localizations;

/// <summary>
/// Names of the AppResources keys that BaseViewModel reads; each constant's value is its own name.
/// </summary>
public static class LocConsts
{
    public const string AuthError = nameof(AuthError);
    public const string CannotDeleteYourselfFromNetwork = nameof(CannotDeleteYourselfFromNetwork);
    public const string InternetRequired = nameof(InternetRequired);
    public const string MissingCache = nameof(MissingCache);
    public const string Ok = nameof(Ok);
    public const string Timeout = nameof(Timeout);
    public const string TryAgainLater = nameof(TryAgainLater);
    public const string UpdatesAvailable = nameof(UpdatesAvailable);
    public const string UpdatesAvailable_UpdateLater = nameof(UpdatesAvailable_UpdateLater);
    public const string Warning = nameof(Warning);
}
