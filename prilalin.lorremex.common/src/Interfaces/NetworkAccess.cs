/*
 * Network reach levels, from 0 for Unknown through 4 for full Internet access.
 */
namespace prilalin.lorremex.common.Interfaces;

public enum NetworkAccess
{
    Unknown = 0,
    None = 1,
    Local = 2,
    ConstrainedInternet = 3,
    Internet = 4
}
