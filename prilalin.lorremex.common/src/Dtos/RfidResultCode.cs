/*
 * Outcome of an RFID check; the default value, 0, is GenericError.
 */
namespace prilalin.lorremex.common.Dtos;

public enum RfidResultCode
{
    GenericError = 0,
    DuplicateError,
    CompatibilityError,
    IsRegistered,
    NewRfid
}
