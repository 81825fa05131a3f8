namespace prilalin.lorremex.common.Dtos;

/// <summary>
/// Values match socket position; zero is the unset default.
/// </summary>
public enum Sockets
{
    Unknown = 0,
    Primary = 1,
    Secondary = 2
}
