/*
 * Holds one glyph string constant, usable wherever a compile-time constant is needed.
 */
namespace prilalin.lorremex.Dto;

internal class IcoEcoFont
{
    public const string ico_eco_dark_font = "\ue900";
}
