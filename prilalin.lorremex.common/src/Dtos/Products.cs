/*
 * Individual products, with Unknown as 0, splitting several families into tethered and socket
 * variants.
 */
namespace prilalin.lorremex.common.Dtos;

public enum Products
{
    Unknown = 0,
    PrilalinBoxC,
    PrilalinBoxMax,
    PrilalinBoxShareTethered,
    PrilalinBoxShareSocket,
    PrilalinBoxHomeTethered,
    PrilalinBoxHomeSocket,
    PrilalinBoxChargy,
    UrbanTethered,
    UrbanSocket
}
