/*
 * Entity type and identifier pair, both kept as text.
 */
namespace prilalin.lorremex.common.Dtos.Shared;

public class TbId
{
    public string EntityType { get; set; }

    public string Id { get; set; }
}
