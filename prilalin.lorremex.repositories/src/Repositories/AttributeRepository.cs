using Attribute = prilalin.lorremex.repositories.Models.Attribute;

namespace prilalin.lorremex.repositories;

public interface IAttributeRepository : IRepository<Attribute>
{
    /// <summary>
    /// The pending edit of one local row ("DEVICE" or "ASSET"), or null.
    /// </summary>
    Task<Attribute> GetByLocalId(string entityType, int localEntityId);
}

public class AttributeRepository : BaseRepository<Attribute>, IAttributeRepository
{
    public Task<Attribute> GetByLocalId(string entityType, int localEntityId) =>
        FirstWhereAsync("\"EntityType\" = ? AND \"LocalEntityId\" = ?", entityType, localEntityId);

    /// <summary>
    /// An attribute built afresh (no Id) stands for the pending edit of its entity, so the rows of
    /// that entity are deleted.
    /// </summary>
    public override Task<int> DeleteAsync(Attribute item) =>
        item is { Id: null }
            ? DeleteWhereAsync("\"EntityType\" = ? AND \"LocalEntityId\" = ?", item.EntityType, item.LocalEntityId)
            : base.DeleteAsync(item);
}
