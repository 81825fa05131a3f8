/*
 * A table row holding one app version text; its Id is given on insert.
 */
using SQLite;

namespace prilalin.lorremex.repositories.Models;

public class AppConfiguration : IAmAModel
{
    [PrimaryKey, AutoIncrement]
    public int? Id { get; set; }
    public string AppVersion { get; set; }
}
