/*
 * Generic table access for one model type over the connection all repositories share, so each call
 * works on whichever file DatabaseSettings names at that moment. Init creates the table and must
 * come before row access. RecreateTableWithData rebuilds the table after a schema change. The
 * protected helpers let subclasses query by a raw SQL condition whose values are bound as ?
 * parameters.
 */
using prilalin.lorremex.repositories.Models;
using SQLite;

namespace prilalin.lorremex.repositories;

/// <summary>
/// The common contract over the shared connection. Each table is named after its model class.
/// </summary>
public abstract class BaseRepository<T> : IRepository<T>
    where T : IAmAModel, new()
{
    protected static SQLiteAsyncConnection Connection => Database.Connection;

    protected static string TableName => typeof(T).Name;

    public Task Init() => Connection.CreateTableAsync<T>();

    public Task DeleteTable() => Connection.DropTableAsync<T>();

    public Task<TableMapping> GetMapping() => Connection.GetMappingAsync<T>();

    public async Task RecreateTableWithData()
    {
        var mapping = await GetMapping();
        var oldColumns = (await Connection.QueryAsync<Column>(
                "SELECT name AS Name, type AS Type FROM pragma_table_info(?)", mapping.TableName))
            .Select(c => c.Name)
            .ToList();

        if (oldColumns.Count == 0)
        {
            await Init();
            return;
        }

        var oldTable = mapping.TableName + "_old";
        // Only columns in both schemas are copied. For model columns Id, Name, Email and old
        // columns Id, Name, Phone, this gives "Id", "Name": Phone's data is dropped and Email is
        // left to its default.
        var shared = string.Join(", ", mapping.Columns
            .Select(c => c.Name)
            .Where(oldColumns.Contains)
            .Select(name => $"\"{name}\""));

        // The steps run in one transaction, so an exception rolls back to the original table.
        await Connection.RunInTransactionAsync(db =>
        {
            // A leftover table with the _old name would make the rename fail.
            db.Execute($"DROP TABLE IF EXISTS \"{oldTable}\"");
            db.Execute($"ALTER TABLE \"{mapping.TableName}\" RENAME TO \"{oldTable}\"");
            db.CreateTable<T>();
            if (shared.Length > 0)
            {
                db.Execute($"INSERT INTO \"{mapping.TableName}\" ({shared}) SELECT {shared} FROM \"{oldTable}\"");
            }
            db.Execute($"DROP TABLE \"{oldTable}\"");
            // The indexes went away with the old table (they had moved to it on rename).
            db.CreateTable<T>();
        });
    }

    public async Task TryDeleteAllAsync()
    {
        try
        {
            await Connection.DeleteAllAsync<T>();
        }
        catch (SQLiteException)
        {
            // The table does not exist yet: nothing to delete.
        }
    }

    public Task<List<T>> GetAllAsync() => Connection.Table<T>().ToListAsync();

    public Task<T> GetAsync(int id) => Connection.FindAsync<T>(id);

    public async Task<int> InsertAsync(T item)
    {
        await Connection.InsertAsync(item);
        // Reads the Id back from the item after the insert; gives 0 if it is still null.
        return item.Id ?? 0;
    }

    public Task<int> UpdateAsync(T item) =>
        item is null ? Task.FromResult(0) : Connection.UpdateAsync(item);

    public virtual Task<int> DeleteAsync(T item) =>
        item is null ? Task.FromResult(0) : Connection.DeleteAsync(item);

    /// <summary>
    /// The row with the lowest Id among those matching the condition, or null.
    /// </summary>
    protected Task<T> FirstWhereAsync(string condition, params object[] args) =>
        Connection.FindWithQueryAsync<T>(
            $"SELECT * FROM \"{TableName}\" WHERE {condition} ORDER BY \"Id\" LIMIT 1", args);

    /// <summary>
    /// The condition text goes into the SQL as is; only args are bound.
    /// </summary>
    protected Task<List<T>> WhereAsync(string condition, params object[] args) =>
        Connection.QueryAsync<T>($"SELECT * FROM \"{TableName}\" WHERE {condition} ORDER BY \"Id\"", args);

    protected Task<int> DeleteWhereAsync(string condition, params object[] args) =>
        Connection.ExecuteAsync($"DELETE FROM \"{TableName}\" WHERE {condition}", args);
}
