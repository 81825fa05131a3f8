using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.services.CustomEventArgs;

/// <summary>
/// Carries the language the user switched to.
/// </summary>
public class LanguageDtoEventArgs : EventArgs
{
    public LanguageDtoEventArgs(LanguageDto languageDto)
    {
        LanguageDto = languageDto;
    }

    public LanguageDto LanguageDto { get; }
}
