namespace prilalin.lorremex.repositories.Maintenance.Models;

/// <summary>
/// Stored as its number: do not renumber.
/// </summary>
public enum MaintenanceStage
{
    InProgress = 0,
    Finalized = 1,
    Junk = 2
}
