namespace prilalin.lorremex.Localizations;

/// <summary>
/// Names of the AppResources keys that the new-member page reads; each constant's value is its
/// own name. OK and Ok are two keys: a resx cannot hold names that differ only in case, so "OK"
/// has no entry and Localizator returns the key itself, which reads the same.
/// </summary>
public static class Localization
{
    public const string Admin = nameof(Admin);
    public const string BaseMember = nameof(BaseMember);
    public const string Error = nameof(Error);
    public const string Info = nameof(Info);
    public const string NullEmail = nameof(NullEmail);
    public const string OK = nameof(OK);
    public const string Ok = nameof(Ok);
    public const string User = nameof(User);
    public const string UserAddedNetwork = nameof(UserAddedNetwork);
    public const string UserAlreadyInsideNetwork = nameof(UserAlreadyInsideNetwork);
    public const string UserNotExists = nameof(UserNotExists);
    public const string Warning = nameof(Warning);
    public const string WithSuccess = nameof(WithSuccess);
}
