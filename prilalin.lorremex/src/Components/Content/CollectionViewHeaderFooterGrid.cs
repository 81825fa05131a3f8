/*
 * Grid subtype with no added members or behavior of its own.
 */
namespace prilalin.lorremex.Components.Content;

public class CollectionViewHeaderFooterGrid : Grid
{
    public CollectionViewHeaderFooterGrid() : base()
    {
    }
}
