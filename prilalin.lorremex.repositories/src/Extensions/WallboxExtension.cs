using System.Text.Json;
using prilalin.lorremex.repositories.Models;
using Attribute = prilalin.lorremex.repositories.Models.Attribute;

namespace prilalin.lorremex.repositories.Extensions;

public static class WallboxExtension
{
    /// <summary>
    /// The pending edit of a wallbox: its JSON under entity type "DEVICE". Without an entityId the
    /// wallbox's own backend id is used.
    /// </summary>
    public static Attribute GetAttribute(this Wallbox wallbox, int localId, string entityId = "") =>
        new()
        {
            EntityType = "DEVICE",
            LocalEntityId = localId,
            EntityId = string.IsNullOrEmpty(entityId) ? wallbox.EntityId : entityId,
            Attributes = JsonSerializer.Serialize(wallbox)
        };
}
