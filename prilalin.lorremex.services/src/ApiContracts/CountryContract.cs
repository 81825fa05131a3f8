namespace prilalin.lorremex.services.ApiContracts;

/// <summary>
/// Country entry for address forms, with its name translated into the culture given.
/// </summary>
public class CountryContract
{
    #region Properties

    /// <summary>
    /// English name of the country
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Translated country name
    /// </summary>
    public string TranslatedName { get; set; }

    /// <summary>
    /// Indicates if the country is part of the EU
    /// </summary>
    public bool IsEuropean { get; set; }

    /// <summary>
    /// Culture for translated name
    /// </summary>
    public string Culture { get; set; }

    #endregion
}
