/*
 * Works out which of a fixed set of cultures the user uses, saves changes through the user
 * service, and maps the language to localized manual, support and privacy links.
 * GetAvailableLanguage filters the runtime's culture list down to the whitelist. Each method that
 * reads the stored user language looks it up in that list and falls back to en-US or a default
 * link when nothing matches. SetDefaultLanguage picks the stored language, then the UI culture,
 * then en-US, and always routes through ChangeLanguage, which edits the fetched user record and
 * saves it. The privacy link keys on the formatting culture instead of the stored language.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using prilalin.lorremex.common.Dtos;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.services.Services;

public class LanguageService : ILanguageService
{
  private readonly IUserService _userService;
  private readonly ILogger<LanguageService> _logger;
  /// <summary>
  /// Names the runtime does not know are dropped by GetAvailableLanguage, and SetDefaultLanguage's
  /// Single lookup of en-US throws if en-US is not in the filtered list.
  /// </summary>
  private readonly string[] _availableLanguageNames =
    ["it-IT", "en-US", "es-ES", "fr-FR", "pt-PT", "de-DE", "pl-PL"];

  public LanguageService(IUserService userService, ILogger<LanguageService> logger)
  {
    _userService = userService;
    _logger = logger;
  }

  public LanguageDto[] GetAvailableLanguage()
  {
    // Result order follows the runtime's culture enumeration, not this array's order.
    return CultureInfo.GetCultures(CultureTypes.AllCultures).Where(s => _availableLanguageNames.Contains(s.Name))
      .Select(s => new LanguageDto(s.DisplayName, s.Name)).ToArray();
  }

  public async Task ChangeLanguage(LanguageDto selectedLanguage)
  {
    var user = await _userService.FindUserByEmailAsync();
    // When no user is found, nothing is changed and nothing is logged.
    if (user == null)
    {
      return;
    }
    _logger.LogDebug("changing language from {PreviousLanguage} to {UserLanguage}", user.UserAttribute.Language, selectedLanguage.LanguageIso);
    // The new value is set before saving, and a failing save below is only logged, so callers see
    // the call complete either way.
    user.UserAttribute.Language = selectedLanguage.LanguageIso;

    try
    {
      await _userService.UpdateUserAsync(user, selectedLanguage);
    }
    catch (Exception e)
    {
      _logger.LogError("{@Method} {@Exception}", nameof(LanguageService), e);
    }
  }

  public async Task SetDefaultLanguage()
  {
    var availableLanguages = GetAvailableLanguage();
    var userLanguage = await GetCurrentUserLanguageAsync();
    if (string.IsNullOrEmpty(userLanguage))
    {
      _logger.LogDebug("user has not a default language, applying one");
      var cultureInfo = CultureInfo.CurrentUICulture;
      // Matching is on the exact name, so a UI culture of "it-CH" finds nothing and falls through
      // to en-US.
      var applyLanguageBySystem = availableLanguages.SingleOrDefault(s => s.LanguageIso == cultureInfo.Name);
      if (applyLanguageBySystem != null)
      {
        await ChangeLanguage(applyLanguageBySystem);
      }
      else
      {
        var appLanguage = availableLanguages.Single(s => s.LanguageIso == "en-US");
        await ChangeLanguage(appLanguage);
      }
    }
    else
    {
      _logger.LogDebug("user has a default language: {UserLanguage}", userLanguage);
      // A stored value that is no longer listed, such as "ja-JP", is overwritten with en-US. A
      // listed value is saved again unchanged, so every call writes the user.
      var applyLanguageBySystem = availableLanguages.SingleOrDefault(s => s.LanguageIso == userLanguage);

      if (applyLanguageBySystem != null)
      {
        await ChangeLanguage(applyLanguageBySystem);
      }
      else
      {
        var appLanguage = availableLanguages.Single(s => s.LanguageIso == "en-US");
        await ChangeLanguage(appLanguage);
      }
    }
  }

  public async Task<string> GetManualUriStringByCurrentLanguage()
  {
    var availableLanguages = GetAvailableLanguage();
    var userLanguage = await GetCurrentUserLanguageAsync();
    // A null or unlisted language returns the default link.
    var appLanguage = availableLanguages.SingleOrDefault(s => s.LanguageIso == userLanguage);
    if (appLanguage == null)
    {
      return "https://vendor.example/download-center/";
    }

    // Only four of the seven languages have their own manual link, so pt-PT, de-DE and pl-PL reach
    // the default arm.
    userLanguage = appLanguage.LanguageIso switch
    {
      "it-IT" => "https://vendor.example/it/download-center/",
      "fr-FR" => "https://vendor.example/fr/download-center/",
      "en-US" => "https://vendor.example/download-center/",
      "es-ES" => "https://vendor.example/es/download-center/",
      _ => "https://vendor.example/download-center/"
    };

    return userLanguage;
  }

  public async Task<string> GetSupportUriStringByCurrentLanguage()
  {
    var availableLanguages = GetAvailableLanguage();
    var userLanguage = await GetCurrentUserLanguageAsync();
    var translations = availableLanguages.SingleOrDefault(s => s.LanguageIso == userLanguage);
    if (translations == null)
    {
      return "https://support.vendor.example/portal/en/newticket";
    }

    // All seven whitelisted names have an arm, so the default arm is reached only if the whitelist
    // grows.
    userLanguage = translations.LanguageIso switch
    {
      "it-IT" => "https://support.vendor.example/portal/it/newticket",
      "fr-FR" => "https://support.vendor.example/portal/fr/newticket",
      "en-US" => "https://support.vendor.example/portal/en/newticket",
      "es-ES" => "https://support.vendor.example/portal/es/newticket",
      "pl-PL" => "https://support.vendor.example/portal/pl/newticket",
      "pt-PT" => "https://support.vendor.example/portal/pt/newticket",
      "de-DE" => "https://support.vendor.example/portal/de/newticket",
      _ => "https://support.vendor.example/portal/en/newticket"
    };

    return userLanguage;
  }

  public string GetPrivacyPageByCurrentLanguage()
  {
    var currentCulture = GetCurrentSystemLanguage();
    // An empty name comes from the invariant culture.
    if (string.IsNullOrWhiteSpace(currentCulture))
    {
      return "https://vendor.example/privacy-policy-app/";
    }

     // A hyphen is appended before slicing so that two-letter neutral names match their prefix.
     // This keys on the current formatting culture, not the stored user language, so
     // "it-CH" still gets the Italian page.
     currentCulture = (currentCulture + "-")[..3] switch
      {
        "it-" => "https://vendor.example/it/privacy-policy-app/",
        "es-" => "https://vendor.example/es/privacy-policy-app/",
        "fr-" => "https://vendor.example/fr/privacy-policy-app//",
        _ => "https://vendor.example/privacy-policy-app/"
      };
    return currentCulture;
  }

  public async Task<LanguageDto> GetCurrentLanguage()
  {
    var availableLanguages = GetAvailableLanguage();
    var userLanguage = await GetCurrentUserLanguageAsync();
    var evaluateLanguage = availableLanguages.SingleOrDefault(s => s.LanguageIso == userLanguage);
    // The fallback is a new object rather than the list entry, so its display text is the fixed
    // "English".
    return evaluateLanguage ?? new LanguageDto("English", "en-US");
  }

  private async Task<string> GetCurrentUserLanguageAsync()
  {
    var user = await _userService.FindUserByEmailAsync();

    // Returns null if the user lookup returns null; a null language here is treated as unset by
    // SetDefaultLanguage.
    return user?.UserAttribute.Language;
  }

  /// <summary>
  /// This is the formatting culture, which can differ from the CurrentUICulture used by
  /// SetDefaultLanguage.
  /// </summary>
  private string GetCurrentSystemLanguage()
  {
    return CultureInfo.CurrentCulture.Name;
  }
}

/// <summary>
/// Pairs a display name with a culture name. Callers compare instances through LanguageIso, because
/// the class defines no value equality.
/// </summary>
public class LanguageDto(string languageString, string languageIso)
{
  public string LanguageString { get; } = languageString;
  public string LanguageIso { get; } = languageIso;
}
