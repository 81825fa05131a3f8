using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

/// <summary>
/// Input of the country picker. The country passed in is wrapped as the selected entry (null
/// when none is chosen yet), and going back returns it unchanged.
/// </summary>
public class CountryPickerPopupDto
{
    public SelectableCountryDto CountryDto { get; }
    public string Culture { get; }
    public bool RequireInstaller { get; }
    public bool UseCache { get; }

    private CountryPickerPopupDto(SelectableCountryDto countryDto, string culture, bool requireInstaller, bool useCache)
    {
        CountryDto = countryDto;
        Culture = culture;
        RequireInstaller = requireInstaller;
        UseCache = useCache;
    }

    internal static CountryPickerPopupDto Create(CountryDto country, string culture, bool requireInstaller = false, bool useCache = true)
    {
        var selectable = country == null ? null : new SelectableCountryDto { CountryDto = country, IsSelected = true };
        return new CountryPickerPopupDto(selectable, culture, requireInstaller, useCache);
    }
}
