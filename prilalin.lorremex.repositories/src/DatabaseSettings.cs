using SQLite;

namespace prilalin.lorremex.repositories;

/// <summary>
/// Where the one SQLite file shared by every repository lives. The host (or a test) may point
/// DatabasePath at another file before the first repository call, or later: the next call opens
/// the new file.
/// </summary>
public static class DatabaseSettings
{
    public const string DatabaseFilename = "prilalinlorremex.db3";

    public const SQLiteOpenFlags Flags =
        SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache;

    public static string DatabasePath { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DatabaseFilename);
}

/// <summary>
/// Holds the connection that all repositories share. DateTime values are stored as ticks, which
/// the integrity check of the migration service expects.
/// </summary>
internal static class Database
{
    private static readonly object Lock = new();
    private static SQLiteAsyncConnection _connection;
    private static string _path;

    public static SQLiteAsyncConnection Connection
    {
        get
        {
            lock (Lock)
            {
                var path = DatabaseSettings.DatabasePath;
                if (_connection is null || _path != path)
                {
                    var folder = Path.GetDirectoryName(Path.GetFullPath(path));
                    if (!string.IsNullOrEmpty(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    _connection = new SQLiteAsyncConnection(path, DatabaseSettings.Flags, storeDateTimeAsTicks: true);
                    _path = path;
                }

                return _connection;
            }
        }
    }
}
