namespace prilalin.lorremex.common.Helpers;

/// <summary>
/// Names the environment the app runs in; it selects the embedded appsettings.{env}.json.
/// </summary>
public static class EnvHelper
{
    public const string VariableName = "PRILALIN_ENV";
    public const string DefaultEnvironment = "Local";

    public static string GetEnvVariable =>
        Environment.GetEnvironmentVariable(VariableName) is { Length: > 0 } env ? env : DefaultEnvironment;
}
