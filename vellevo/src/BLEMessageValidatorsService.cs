/*
 * Checks raw BLE response frames before their payload is used. Each check takes the byte array and
 * reports its first failure through a shared ref error string, and the two public methods wrap
 * that string into a StatusReponse. The frame layout these checks assume is two start bytes (0xda
 * 0x2e), a two-byte command stored low byte first, a 16-bit payload length at offset 4, a 16-bit
 * device status at offset 6, and a CRC-8 in the last byte. The header check must run first,
 * because it is what guarantees at least eight bytes for the fixed-offset reads that follow.
 */
using System;
using System.Linq;
using prilalin.lorremex.repositories;
using prilalin.lorremex.common.BleModel;
using vellevo.Protocol;
using static prilalin.lorremex.repositories.Extensions.BLEPayloadResponseExtension;

namespace vellevo
{
    /// <summary>
    /// Holds no state: every check is static and the public methods keep no fields, so one instance
    /// can serve any number of calls.
    /// </summary>
    public class BLEMessageValidatorsService : IBLEMessageValidatorsService
    {
        /// <summary>
        /// Checks run in the order header, CRC, device status, payload length, and the first
        /// failure wins, so a frame with a non-zero status is reported by its status even if its
        /// length field is also wrong.
        /// </summary>
        public StatusReponse ValidatorsAndPayloadStatusReader(byte[] message, int commandFirstByte, int commandSecondByte, int messageLength, string methodName) {
            var errorMessage = string.Empty;
            //retrieving insizial values
            if (!MessageHeaderValidator(message, commandFirstByte, commandSecondByte,
                    methodName, ref errorMessage)) {
                // The header check writes the literal marker "0xfff1" when bytes 2 and 3 hold f1
                // ff, and here that becomes GENERIC_FAILURE with no ErrorMessage instead of a
                // protocol error.
                if (errorMessage == "0xfff1")
                    return new StatusReponse { Status = StatusCode.GENERIC_FAILURE};
                return new StatusReponse { Status = StatusCode.PROTOCOLERR, ErrorMessage = errorMessage };
            }

            if (!MessageCRCValidator(message, methodName, ref errorMessage)) 
                return new StatusReponse { Status = StatusCode.PROTOCOLERR, ErrorMessage = errorMessage};

            // The status field is read only after the CRC check has passed, so its value comes
            // from a frame whose bytes match their checksum.
            var statusCode = PayloadStatusReader(DUint16(message, 6), ref errorMessage);
            if (!statusCode.Succeeded()) 
                return new StatusReponse { Status = statusCode, ErrorMessage = errorMessage};

            // Reached only when the device reported success, so a length mismatch is reported only
            // for frames the device marked as successful.
            if (!MessagePayloadLenValidator(message, messageLength, methodName, ref errorMessage))
                return new StatusReponse { Status = StatusCode.PROTOCOLERR, ErrorMessage = errorMessage};

            // Success is an object with no fields set, so Status and ErrorMessage keep their
            // defaults.
            return new StatusReponse { };
        }

        /// <summary>
        /// Runs the same checks without the status field, in the order header, length, CRC. A
        /// header failure with the f1 ff command is not singled out here, so it returns PROTOCOLERR
        /// with ErrorMessage set to "0xfff1".
        /// </summary>
        public StatusReponse ValidatorsWithoutStatus(byte[] message, int commandFirstByte, int commandSecondByte, int messageLength, string methodName) {

            var errorMessage = string.Empty;
            //retrieving insizial values
            if (!MessageHeaderValidator(message, commandFirstByte, commandSecondByte,
                    methodName, ref errorMessage))
                return new StatusReponse { Status = StatusCode.PROTOCOLERR, ErrorMessage = errorMessage };


            if (!MessagePayloadLenValidator(message, messageLength, methodName, ref errorMessage))
                return new StatusReponse { Status = StatusCode.PROTOCOLERR, ErrorMessage = errorMessage };

            if (!MessageCRCValidator(message, methodName, ref errorMessage))
                return new StatusReponse { Status = StatusCode.PROTOCOLERR, ErrorMessage = errorMessage };

            return new StatusReponse { };
        }

        /// <summary>
        /// Returns false at the first failing rule, with a description in error. messageName is
        /// used only in that text.
        /// </summary>
        static bool MessageHeaderValidator(byte[] message, int commandFirstByte, int commandSecondByte,
            string messageName, ref string error)
        {
            // Any array shorter than 8 bytes also fails the next check; this one gives arrays of 0
            // or 1 byte their own message.
            if (message.Length < 2) {
                error = $"Start bytes are not present, bytes found are: {BitConverter.ToString(message)}";
                return false;
            }
            // Eight bytes cover the start bytes, command, length and status, which lets the later
            // code read offsets 4 to 7 without further bounds checks.
            if (message.Length < 8) {
                error = $"Message lenght has less than 8 bytes. Bytes found are: {BitConverter.ToString(message)}";
                return false;
            }

            if (message[0] != 0xda || message[1] != 0x2e)
            {
                error = $"Start bytes are not 0xda 0x2e, bytes found are {message[0]:X} {message[1]:X}";
                return false;
            }

            // The command is stored low byte first. For a command written as 0x01 0x23,
            // commandFirstByte is 0x01 and commandSecondByte is 0x23, so the frame must hold 0x23
            // at index 2 and 0x01 at index 3.
            if (message[2] != commandSecondByte || message[3] != commandFirstByte)
            {
                // Bytes f1 ff, read the same way, are command 0xfff1. Only in that case is error
                // set to the fixed marker string, which ValidatorsAndPayloadStatusReader compares
                // against verbatim.
                if (message[2] == 0xf1 && message[3] == 0xff)
                {
                    error = "0xfff1";
                    return false;
                }
                error = $"Expected to found {messageName} ({commandFirstByte:X2} {commandSecondByte:X2}), but found {message[2]:X} {message[3]:X}";
                return false;
            }
            return true;
        }

        /// <summary>
        /// A zero status leaves error untouched. Any other value picks a text by matching the
        /// number against the StatusCode members.
        /// </summary>
        static StatusCode PayloadStatusReader(ushort status, ref string error)
        {
            if (status != 0)
            {
                string message = status switch
                {
                    (ushort)StatusCode.PROTOCOLERR     => "A general DZCop protocol violation has been detected." +
                                             "May imply wrong data size, wrong data layout or a communication error.",
                    (ushort)StatusCode.WRONGCRC        => "A packet with an invalid CRC has been received. This is likely a communication error.",
                    (ushort)StatusCode.INVALIDPARAM    => "An invalid parameter has been received. This is generally due to mismatched software versions or a development error.",
                    (ushort)StatusCode.UNSUPPORTED     => "An unsupported command has been received. This may be due to a data transfer error, mismatched software versions or simply a transient problem during development.",
                    (ushort)StatusCode.NOTRETRIEVED    => "Failed to retrieve some data from a device other than storage",
                    (ushort)StatusCode.NOTSAVED        => "Failed to write to device storage. Data may or may not have been saved.",
                    (ushort)StatusCode.NOTLOADED       => "Failed to read from device storage.",
                    (ushort)StatusCode.TIMEOUT         => "The maximum time for the operation (or an operation substep) has been exceeded",
                    (ushort)StatusCode.SYSTEMCALLERR   => "A system call failed in the process of carrying the command actions",
                    (ushort)StatusCode.GENERIC_FAILURE => "A general error, not covered by any other specific constant, has occured",
                    (ushort)StatusCode.INTERMODERR     => "Error in the communication between system modules",
                    (ushort)StatusCode.READONLY        => "A write request cannot be completed because the target to write is read only",
                    (ushort)StatusCode.TOOMANYARGS     => "The received command request contains too many arguments",
                    (ushort)StatusCode.ONGOINGCHARGE   => "Requested operation is not allowed while charging session is ongoing",
                    (ushort)StatusCode.USRIDNOTACK     => "Requested operation cannot be performed because the associated UserID is not acknowledged",
                    (ushort)StatusCode.NOTLOCKEDYET    => "Requested operation cannot be performed because the EVSE is already unlocked",
                    ((ushort)StatusCode.BUSY)          => "The EVSE is booting or installing a new software version",
                    ((ushort)StatusCode.APPOUTDATED)   => "The EVSE is refusing to receive BLE commands from an unsupported app version",
                    ((ushort)StatusCode.OCPPDISABLED)  => "Requested operation cannot be performed because the associated command is not managed with OCPP enabled",
                    ((ushort)StatusCode.MODENOTCONF)   => "The EVSE is refusing to set an operating mode because a valid configuration is missing for the operating mode to be activated",
                    ((ushort)StatusCode.INVALIDMODE)   => "The requested command can’t be executed in the current EVSE operating mode",
                    ((ushort)StatusCode.MASTERFOUND)   => "The requested operation cannot be performed when there is already a master in the network",
                    ((ushort)StatusCode.EXTSLAVECH)    => "The requested operation cannot be performed when an external slave is charging",
                    ((ushort)StatusCode.UNSUPPORTEDMODE2) => "The requested operation is not supported when EVSE has IEC61851 Mode2 ON",
                    ((ushort)StatusCode.SESSIONIDNOACK)=> "Requested operation cannot be performed because the associated sessionID is not acknowledged",
                    ((ushort)StatusCode.NOPENDINGCHARGE)=> "Requested operation requires an ongoing session to be performed but the EVSE has no chargng sessions ongoing",
                    ((ushort)StatusCode.REMOTECOMRUNNING)=> "Requested operation cannot be performed when a remote command is being executed",
                    var _ => "Status code not recognized"
                };
                // The chosen text goes to standard output and also back to the caller through
                // error.
                Console.WriteLine("PayloadStatusReader message = " + message);
                error = message;
            }
            // Enum.Parse on the decimal string of status yields the member with that number, so 0
            // gives the member valued 0. A number with no matching member still parses, to an
            // unnamed StatusCode value, which pairs with the "not recognized" text above.
            return Enum.Parse<StatusCode>(status.ToString());
        }

        /// <summary>
        /// messageLength is compared against the 16-bit length field at offsets 4 and 5, not
        /// against the length of the array.
        /// </summary>
        static bool MessagePayloadLenValidator(byte[] message, int messageLength, string messageName, ref string error)
        {
            if (DUint16(message, 4) != messageLength)
            {
                error = $"Expected to found {messageName} ({messageLength}), but found {message[4]:X}";
                return false;
            }
            return true;
        }

        static bool MessageCRCValidator(byte[] message, string messageName, ref string error)
        {
            // The last index is passed as the byte count, so the CRC-8 is computed over every byte
            // except the last, and the result must equal that last byte.
            var crc = VelleVoEncoder.Calc_CRC_8(message, message.Length - 1);
            if (crc != message[message.Length - 1])
            {
                error = $"Wrong crc for {messageName}, expected {crc:X}, but found {message[message.Length - 1]:X}";
                return false;
            }
            return true;
        }

        /// <summary>
        /// BitConverter reads in the host's byte order, so on a little-endian host the bytes 0x10
        /// 0x00 at from and from+1 give 16. Both bytes must lie inside the array.
        /// </summary>
        static ushort DUint16(byte[] temp,int from)
        {
            return BitConverter.ToUInt16(temp, from);
        }
    }
}
