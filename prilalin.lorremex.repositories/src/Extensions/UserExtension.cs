using System.Text.Json;
using prilalin.lorremex.repositories.Models;
using Attribute = prilalin.lorremex.repositories.Models.Attribute;

namespace prilalin.lorremex.repositories.Extensions;

public static class UserExtension
{
    /// <summary>
    /// The pending edit of a user: its JSON under entity type "ASSET". Without an entityId the
    /// user's own backend id is used.
    /// </summary>
    public static Attribute GetAttribute(this User user, int localId, string entityId = "") =>
        new()
        {
            EntityType = "ASSET",
            LocalEntityId = localId,
            EntityId = string.IsNullOrEmpty(entityId) ? user.EntityId : entityId,
            Attributes = JsonSerializer.Serialize(user)
        };
}
