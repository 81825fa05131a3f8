/*
 * Builds the app's version label from the platform version and build strings, adding the
 * environment name unless it is "Prod". The static GetVersion and the IAppVersion method Version
 * return the same text.
 */
using Microsoft.Maui.Controls;
using prilalin.lorremex.common.Helpers;
using prilalin.lorremex.common.Interfaces;

namespace prilalin.lorremex.Helpers;

public class AppVersionHelper : IAppVersion
{
    public static string GetVersion()
    {
        string environment = EnvHelper.GetEnvVariable;
        // Example: version 2.1, build 40 and environment "Test" give "2.1(40) - Test"; in "Prod"
        // the result is "2.1(40)".
        environment = environment == "Prod" ? string.Empty : " - " + environment;
        return AppInfo.Current.VersionString + "(" + AppInfo.Current.BuildString + ")" + environment;
    }

    public string Version()
    {
        string environment = EnvHelper.GetEnvVariable;
        environment = environment == "Prod" ? string.Empty : " - " + environment;
        return AppInfo.Current.VersionString + "(" + AppInfo.Current.BuildString + ")" + environment;
    }

    public static string GetVersionString => AppInfo.Current.VersionString;
}
