/*
 * Holds a country's name, its translated name, a European flag and a culture string.
 */
namespace prilalin.lorremex.common.Dtos
{
    public class CountryDto
    {
        public string Name { get; set; }
        public string TranslatedName { get; set; }
        public bool IsEuropean { get; set; }
        public string Culture { get; set; }
    }
}
