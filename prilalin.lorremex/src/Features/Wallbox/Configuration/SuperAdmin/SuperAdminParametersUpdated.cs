namespace prilalin.lorremex.Features.Wallbox.Configuration.SuperAdmin;

/// <summary>
/// What a superadmin edit changed on the wallbox, handed back to the superadmin page so it reads
/// that value again.
/// </summary>
public enum SuperAdminParametersUpdated
{
    ServerLink,
}
