using prilalin.lorremex.repositories.Models;
using SQLite;

namespace prilalin.lorremex.repositories;

/// <summary>
/// What every table repository offers: its table's life cycle (create, drop, rebuild) and plain
/// row access by Id.
/// </summary>
public interface IRepository<T>
    where T : IAmAModel, new()
{
    Task Init();
    Task DeleteTable();
    Task<TableMapping> GetMapping();

    /// <summary>
    /// Rebuilds the table with the current schema and keeps the rows, column by column, for the
    /// columns that the old and the new table share.
    /// </summary>
    Task RecreateTableWithData();

    /// <summary>
    /// Deletes every row; a missing table is not an error.
    /// </summary>
    Task TryDeleteAllAsync();

    Task<List<T>> GetAllAsync();

    /// <summary>
    /// Null when no row has that Id.
    /// </summary>
    Task<T> GetAsync(int id);

    /// <summary>
    /// Returns the Id given to the new row, which is also set on the item.
    /// </summary>
    Task<int> InsertAsync(T item);

    Task<int> UpdateAsync(T item);
    Task<int> DeleteAsync(T item);
}
