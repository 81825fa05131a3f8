/*
 * Looks up localized strings by key in the app resources, returning the key itself when none
 * exists. One shared instance follows the user service's language changes: it switches its culture
 * and the app-wide setting, then signals a null property name so every bound indexer value
 * refreshes.
 */
using System.ComponentModel;
using System.Globalization;
using prilalin.lorremex.common;
using prilalin.lorremex.services;
using prilalin.lorremex.services.CustomEventArgs;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.DependencyInjection;

namespace prilalin.lorremex.Localizations;

public class Localizator: INotifyPropertyChanged
{
    public string this[string text]
    {
        get
        {
            // A null CultureInfo makes the resource manager use the current UI culture.
            return AppResources.ResourceManager.GetString(text, CultureInfo) ?? text;
        }
    }

    public static Localizator Instance { get; } = new Localizator();
    public CultureInfo? CultureInfo { get; set; }
    public event PropertyChangedEventHandler? PropertyChanged;

    public void Invalidate()
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
    }

    private Localizator()
    {
        IUserService? userService = IPlatformApplication.Current.Services.GetService<IUserService>();
        // This runs from the static initializer, so a missing IUserService breaks the first use of
        // the class.
        if(userService == null) throw new NotSupportedException();
        userService.LanguageChanged += (sender, dto) =>
        {
            Instance.CultureInfo = new CultureInfo(dto.LanguageDto.LanguageIso);
            PrilalinSettings.CurrentCulture = Instance.CultureInfo;
            Instance.Invalidate();
            Invalidate();
        };
    }
}
