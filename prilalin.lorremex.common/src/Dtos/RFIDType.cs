/*
 * RFID card kind, stored as 0 for anonymous or 1 for named.
 */
namespace prilalin.lorremex.common.Dtos;

public enum RFIDType
{
    Anonymous = 0,
    Named = 1,
}
