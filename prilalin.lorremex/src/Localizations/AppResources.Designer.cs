using System.Globalization;
using System.Resources;

namespace prilalin.lorremex.Localizations;

/// <summary>
/// Strongly typed access to AppResources.resx, written by hand in the shape of a resx designer
/// class. The base name is the manifest name MSBuild gives the embedded resx: root namespace plus
/// folder path. Only the properties that code and XAML (x:Static) read are listed; every other key
/// is read by name through ResourceManager.
/// </summary>
public class AppResources
{
    private static ResourceManager resourceMan;

    internal AppResources()
    {
    }

    public static ResourceManager ResourceManager
    {
        get
        {
            if (resourceMan == null)
            {
                resourceMan = new ResourceManager("prilalin.lorremex.src.Localizations.AppResources", typeof(AppResources).Assembly);
            }
            return resourceMan;
        }
    }

    /// <summary>
    /// Culture of the properties below; null means the current UI culture.
    /// </summary>
    public static CultureInfo Culture { get; set; }

    public static string FwUpdateWhileCharging => ResourceManager.GetString("FwUpdateWhileCharging", Culture);
    public static string InternetRequired => ResourceManager.GetString("InternetRequired", Culture);
    public static string LblTitleNetwork => ResourceManager.GetString("LblTitleNetwork", Culture);
    public static string NeedCpoFwUpdate => ResourceManager.GetString("NeedCpoFwUpdate", Culture);
    public static string NextBtn => ResourceManager.GetString("NextBtn", Culture);
    public static string No => ResourceManager.GetString("No", Culture);
    public static string NoOcppProvidersFound => ResourceManager.GetString("NoOcppProvidersFound", Culture);
    public static string Ok => ResourceManager.GetString("Ok", Culture);
    public static string OnlineToUpdate => ResourceManager.GetString("OnlineToUpdate", Culture);
    public static string ScanWifiError => ResourceManager.GetString("ScanWifiError", Culture);
    public static string ValidationOcppConfig => ResourceManager.GetString("ValidationOcppConfig", Culture);
    public static string Warning => ResourceManager.GetString("Warning", Culture);
    public static string WizardButtonSave => ResourceManager.GetString("WizardButtonSave", Culture);
    public static string Yes => ResourceManager.GetString("Yes", Culture);
}
