/*
 * Declares language selection and language-dependent page lookups; the language list and the
 * privacy page are returned synchronously, the rest through tasks.
 */
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    public interface ILanguageService
    {
        LanguageDto[] GetAvailableLanguage();

        Task ChangeLanguage(LanguageDto selectedLanguage);

        Task SetDefaultLanguage();

        Task<string> GetManualUriStringByCurrentLanguage();

        Task<string> GetSupportUriStringByCurrentLanguage();

        string GetPrivacyPageByCurrentLanguage();

        Task<LanguageDto> GetCurrentLanguage();
    }
}
