namespace prilalin.lorremex.repositories;

/// <summary>
/// Reads the database schema itself.
/// </summary>
public interface IMasterRepository
{
    /// <summary>
    /// The columns of a table as stored; empty when the table does not exist.
    /// </summary>
    Task<List<Column>> GetTableInfo(string tableName);
}

public class MasterRepository : IMasterRepository
{
    public Task<List<Column>> GetTableInfo(string tableName) =>
        Database.Connection.QueryAsync<Column>(
            "SELECT name AS Name, type AS Type FROM pragma_table_info(?) ORDER BY cid", tableName);
}
