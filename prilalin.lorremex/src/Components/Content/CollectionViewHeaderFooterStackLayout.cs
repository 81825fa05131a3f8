/*
 * StackLayout subtype with no added members or behavior of its own.
 */
namespace prilalin.lorremex.Components.Content;

public class CollectionViewHeaderFooterStackLayout : StackLayout
{
    public CollectionViewHeaderFooterStackLayout() : base()
    {
    }
}
