/*
 * Product families from 1 upward; Unknown is 0, and Duo aliases Urban.
 */
namespace prilalin.lorremex.common.Dtos;

public enum ProductFamilies
{
    Unknown = 0,
    PrilalinBoxC,
    PrilalinBoxMax,
    PrilalinBoxShare,
    PrilalinBoxHome,
    PrilalinBoxChargy,
    Urban,
    Duo = Urban,
}
