namespace prilalin.lorremex.Converters;

/// <summary>
/// Which colour of a charger state EvseStateVerboseDtoToColorConverter is asked for: the state text
/// (no parameter) or the balloon behind the state icon.
/// </summary>
public enum EvseStateVerboseDtoToColorParameter
{
    Text,
    Baloon,
}
