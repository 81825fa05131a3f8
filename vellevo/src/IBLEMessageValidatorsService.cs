/*
 * Contract for checking a received BLE message against an expected two-byte command and message
 * length, with one variant also reading payload status; both return a StatusReponse.
 */
using prilalin.lorremex.common.BleModel;

using vellevo.Protocol;

namespace vellevo;

public interface IBLEMessageValidatorsService
{
    StatusReponse ValidatorsAndPayloadStatusReader(byte[] message, int commandFirstByte, int commandSecondByte, int messageLength, string methodName);

    StatusReponse ValidatorsWithoutStatus(byte[] message, int commandFirstByte, int commandSecondByte, int messageLength, string methodName);
}
