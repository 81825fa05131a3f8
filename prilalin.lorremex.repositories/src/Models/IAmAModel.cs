namespace prilalin.lorremex.repositories.Models;

/// <summary>
/// A row of one of the local tables; the Id is the SQLite row id, given on insert.
/// </summary>
public interface IAmAModel
{
    int? Id { get; set; }
}
