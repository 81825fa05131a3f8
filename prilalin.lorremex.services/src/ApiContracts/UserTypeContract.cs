/*
 * User types. Undefined is 0, so it is the default when unset.
 */
namespace prilalin.lorremex.services.ApiContracts;

public enum UserTypeContract
{
    Undefined,
    Technician
}
