/*
 * Collects bytes received over BLE from a charging station in one shared in-memory buffer and
 * decodes them into typed reply objects. Callers append chunks with Enqueue and poll
 * IsMessageComplete until the declared length has arrived. They then call the one method that
 * matches the expected reply. Each decoder copies the whole buffer and checks it, locally for the
 * older OTA messages and otherwise through the injected validator service, then reads fixed
 * offsets with small reader helpers. Status-only replies clear the buffer whatever the outcome,
 * while most data decoders clear it only after decoding succeeds. With a single buffer read from
 * index 0, messages must be handled one at a time.
 */
using System.Text;
using Semver;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.repositories.Extensions;
using vellevo.Protocol;
using static vellevo.VelleVoEncoder;

namespace vellevo
{
    /// <summary>
    /// Every decoder reads the buffer from index 0, so the buffer must hold exactly one message,
    /// and nothing else, when a decoder is called.
    /// </summary>
    public class VelleVoDecoder
    {
        /// <summary>
        /// IsMessageComplete reads the 16-bit payload length at bytes 4–5 of this six-byte header.
        /// </summary>
        private const int HeaderLength = 6;
        /// <summary>
        /// Replies validated with a status start their data at offset 8, which is HeaderLength plus
        /// these two status bytes. The lengths passed to the validator count these bytes as well:
        /// for example 0x06 is 2 status bytes plus one 4-byte value.
        /// </summary>
        private const int PayloadStatusLenght = 2;

        private readonly IBLEMessageValidatorsService _bleMessageValidatorsService;
        /// <summary>
        /// The stream grows past the initial 4096-byte capacity when needed. Decoders take a copy
        /// with ToArray, which leaves the write position where it is.
        /// </summary>
        private readonly MemoryStream _buffer = new MemoryStream(4096);

        /// <summary>
        /// The validator service is used by every reply decoder except the three legacy OTA readers
        /// and DecodeOTAError, which check bytes themselves.
        /// </summary>
        public VelleVoDecoder(IBLEMessageValidatorsService bleMessageValidatorsService)
        {
            _bleMessageValidatorsService = bleMessageValidatorsService;
        }

        /// <summary>
        /// Appends the chunk at the current write position, which ClearBuffer resets to zero. It
        /// always returns true and does no checking, so completeness must be tested separately with
        /// IsMessageComplete.
        /// </summary>
        public bool Enqueue(byte[] bytes)
        {
            _buffer.Write(bytes, 0, bytes.Length);
            return true;
        }

        /// <summary>
        /// Decodes everything from start to the end of the array as ASCII, so any trailing bytes
        /// also become part of the string.
        /// </summary>
        private static string DecodeString(byte[] temp, int start)
        {
            return Encoding.ASCII.GetString(temp, start, temp.Length - start);
        }

        /// <summary>
        /// Expects at least 12 bytes starting 5, 6, 7, then ASCII text from byte 3 holding five
        /// dot-separated numbers. For example "3.1.2.4.5" gives hardware 3, ESP32 1.2 and STM32
        /// 4.5, with the patch allowed to be absent when parsing.
        /// </summary>
        [Obsolete("Old Protocol, see document https://docs.example/protocol/legacy")]
        public FwVersionResponse? ReadFwVersion(out string error)
        {
            error = string.Empty;

            // On any failed check the method returns null with error set and leaves the buffer
            // untouched for the caller to clear.
            byte[] temp = _buffer.ToArray();
            if (!CheckHeader(ref error, temp, 12, 5, 6, 7))
            {
                return null;
            }

            var response = new FwVersionResponse();
            var tempString = DecodeString(temp, 3);

            if (tempString == null)
            {
                error = $"Wrong string length, it is bigger than the byte array {temp[3]:X2}";
                return null;
            }

            var versions = tempString.Split('.');
            if (versions.Length != 5)
            {
                error = "Wrong string content, it does not contains 5 comma separated numbers " + tempString;
                return null;
            }

            // Convert.ToInt32 and SemVersion.Parse throw on parts that are not numbers, instead of
            // setting error.
            response.HardwareVersion = Convert.ToInt32(versions[0]);
            // Parts 1 and 2 are joined again as major.minor for ESP32, and parts 3 and 4 the same
            // way for STM32.
            response.ESP32 = SemVersion.Parse(string.Join(".", versions.Skip(1).Take(2)), SemVersionStyles.OptionalPatch);
            response.STM32 = SemVersion.Parse(string.Join(".", versions.Skip(3).Take(2)), SemVersionStyles.OptionalPatch);

            // Drops all content so the next Enqueue starts a new message.
            ClearBuffer();

            return response;
        }

        /// <summary>
        /// Tests the minimum length and then bytes 0, 1 and 2 in that order. It stops at the first
        /// mismatch and writes a message describing it. Only the legacy OTA readers use this check.
        /// </summary>
        private static bool CheckHeader(ref string error, byte[] message, int minLength, int operationType, int requestedPayloadId, int payloadId)
        {
            if (message.Length < minLength)
            {
                error = "Wrong lenght";
                return false;
            }

            if (message[0] != operationType)
            {
                error = $"Wrong operation type, expected 0x{operationType:X2} but found 0x{message[0]:X2}";
                return false;
            }

            if (message[1] != requestedPayloadId)
            {
                error = $"Wrong Requested Payload ID, expected 0x{requestedPayloadId:X2} but found 0x{message[1]:X2}";
                return false;
            }

            if (message[2] != payloadId)
            {
                error = $"Wrong oPayload ID, expected 0x{payloadId:X2} but found 0x{message[2]:X2}";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Legacy enter-OTA reply: at least 4 bytes starting 5, 1, 2. Byte 3 is the state: 1 maps
        /// to OK, 2 to Charging and any other value to Unknown.
        /// </summary>
        public EnterOTAResponse? ReadEnterOTA(out string error)
        {

            byte[] temp = _buffer.ToArray();
            error = string.Empty;

            if (!CheckHeader(ref error, temp, 4, 5, 1, 2))
            {
                return null;
            }
            var response = new EnterOTAResponse();
            var enterOTA = temp[3];
            response.State = enterOTA switch
            {
                1 => EnterOTAResponse.EnterOTAState.OK,
                2 => EnterOTAResponse.EnterOTAState.Charging,
                _ => EnterOTAResponse.EnterOTAState.Unknown,
            };

            ClearBuffer();

            return response;
        }

        /// <summary>
        /// Reads the OTA PDU response from the buffer.
        /// </summary>
        public OTAPDUResponse? ReadOTAPDU(out string error)
        {

            byte[] temp = _buffer.ToArray();
            error = string.Empty;


            // The minimum length is 4, but two bytes are read from offset 3, so a 4-byte message
            // yields a one-byte array for ReadUint16BigEndian.
            if (!CheckHeader(ref error, temp, 4, 5, 3, 4))
            {
                return null;
            }

            var response = new OTAPDUResponse();
            // Bytes 3 and 4 are read with the first as the high byte, so 0x02 0x00 gives 512.
            byte[] maxlength = temp.Skip(3).Take(2).ToArray();
            response.MaxPDULength = ReadUint16BigEndian(maxlength);

            ClearBuffer();

            return response;
        }

        /// <summary>
        /// On little-endian hosts the array is reversed in place so that BitConverter reads it as
        /// big-endian. The caller passes a fresh copy, so the message bytes stay unchanged.
        /// </summary>
        private static ushort ReadUint16BigEndian(byte[] array)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(array);
            }

            return BitConverter.ToUInt16(array, 0);
        }

        //Response by the EVSE
        /// <summary>
        /// Get Version Reply
        /// </summary>
        public GetVersionReplyResponse? GetVersionReply()
        {
            byte[] temp = _buffer.ToArray();
            // 0x0E is two status bytes plus the six 16-bit version fields read below.
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(temp, 0x10, 0x01, 0x0E, "GetVersionReply");

            // On a failed check the returned object carries only the status. The buffer is kept,
            // so the caller decides when to clear it.
            if (!statusReponse.Status.Succeeded())
            {
                return new GetVersionReplyResponse
                {
                    ResponseStatus = statusReponse
                };
            }

            // Six 16-bit values from offset 8 are read in pairs as major and minor. On a
            // little-endian host, bytes 02 00 05 00 at offset 8 give hardware version 2.5.
            var response = new GetVersionReplyResponse
            {
                HardwareVersion = new SemVersion(DUint16(temp, 8), DUint16(temp, 10)),
                ESP32 = new SemVersion(DUint16(temp, 12), DUint16(temp, 14)),
                STM32 = new SemVersion(DUint16(temp, 16), DUint16(temp, 18))
            };

            ClearBuffer();

            return response;
        }

        public GetVersionReplyResponse? GetFullVersionReply()
        {

            byte[] temp = _buffer.ToArray();
            // Same layout as GetVersionReply but with 0x12 = 2 + 16 bytes. ESP32 and STM32 gain a
            // patch number, while hardware stays major.minor.
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(temp, 0x10, 0x03, 0x12, "GetFullVersionReply");

            if (!statusReponse.Status.Succeeded())
            {
                return new GetVersionReplyResponse
                {
                    ResponseStatus = statusReponse
                };
            }

            var response = new GetVersionReplyResponse
            {
                HardwareVersion = new SemVersion(DUint16(temp, 8), DUint16(temp, 10)),
                ESP32 = new SemVersion(DUint16(temp, 12), DUint16(temp, 14), DUint16(temp, 16)),
                STM32 = new SemVersion(DUint16(temp, 18), DUint16(temp, 20), DUint16(temp, 22))
            };

            ClearBuffer();

            return response;
        }

        /// <summary>
        /// Set Parameters Reply
        /// </summary>
        public StatusReponse? SetParametersReply()
        {

            // Status-only reply in which the declared length 0x02 is just the status bytes. The
            // buffer is cleared whatever the status, so the returned object is the only record of
            // it.
            var statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(_buffer.ToArray(), 0x10, 0x11, 0x02, "SetParametersReply");

            ClearBuffer();

            return statusReponse;
        }


        /// <summary>
        /// Get OCPP State
        /// </summary>
        public GetOCPPStateResponse? GetOCPPStateReply()
        {

            byte[] temp = _buffer.ToArray();
            // 0x03 is two status bytes plus the single state byte at offset 8. That byte is cast
            // straight to OCPPStates, so a value with no named member is kept as its number.
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(temp, 0x11, 0x11, 0x03, "GetOCPPStateReply");

            if (!statusReponse.Status.Succeeded())
            {
                return new GetOCPPStateResponse
                {
                    ResponseStatus = statusReponse
                };
            }

            var response = new GetOCPPStateResponse
            {
                OCPPState =(OCPPStates) DUint8(temp, 8),
            };

            ClearBuffer();

            return response;
        }

        /// <summary>
        /// Get Configuration Parameters Reply
        /// </summary>
        public GetParametersResponse? GetParametersReply()
        {

            byte[] temp = _buffer.ToArray();
            // The length argument is taken from bytes 4–5 of the message itself, because the
            // parameter list varies in length.
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(temp, 0x10, 0x21, DUint16(temp, 4), "GetParametersReply");

            if (!statusReponse.Status.Succeeded())
            {
                return new GetParametersResponse
                {
                    ResponseStatus = statusReponse
                };
            }

            var response = new GetParametersResponse();

            // Walks parameter records up to, but not including, the last byte. Each record is a
            // 16-bit parameter id, a type byte and a value, and every case leaves i on the value's
            // last byte so that the loop's i++ lands on the next record. Example: a String8 whose
            // length byte of 3 is at 11 reads text from 12 to 14, sets i to 14, and the next
            // record starts at 15.
            for (int i = 8; i < temp.Length - 1; i++)
            {
                GetParametersResponse.ParameterItem item = new()
                {
                    Parameter = (ParameterName)DUint16(temp, i),
                };
                i += 2;
                // Reads the type byte and moves i to the first byte of the value.
                item.Type = (VariantTypes)DUint8(temp, i++);
                // A type not listed here leaves Data unset and uses up only one value byte.
                switch (item.Type)
                {
                    case VariantTypes.Boolean:
                        item.Data = DBool(temp, i);
                        break;

                    case VariantTypes.String8:
                        // The one-byte prefix limits the text to 255 bytes. If the text would run
                        // past the array, the whole reply is dropped with null and the buffer is
                        // not cleared.
                        byte len = DUint8(temp, i++);
                        if (i + len > temp.Length)
                        {
                            return null;
                        }
                        item.Data = DUTF8(temp, i, len);
                        i = i + len - 1;
                        break;

                    // Four-byte value; i is moved onto its last byte.
                    case VariantTypes.U32:
                        item.Data = DUint32(temp, i);
                        i = i + 3;
                        break;

                    // One-byte values become the matching mode enum for the three parameters that
                    // have one. For every other parameter they stay a plain byte.
                    case VariantTypes.U8:
                        item.Data = item.Parameter switch
                        {
                            ParameterName.Autostart => (AutoStartModes)DUint8(temp, i),
                            ParameterName.EVSEOperatingMode => (EVSEOperatingModes)DUint8(temp, i),
                            ParameterName.ExternallyManagedMode => (ExternallyManagedModes)DUint8(temp, i),
                            _ => DUint8(temp, i),
                        };
                        break;

                }
                response.Payload.Add(item);
            }

            ClearBuffer();

            return response;
        }

        /// <summary>
        /// Set Timestamp Reply
        /// </summary>
        public StatusReponse? SetTimestampReply()
        {

            var statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(_buffer.ToArray(), 0x10, 0x31, 0x02, "SetTimestampReply");


            ClearBuffer();

            return statusReponse;
        }

        public StatusReponse? SetTimestampWithOffsetReply()
        {

            var statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(_buffer.ToArray(), 0x10, 0x33, 0x02, "SetTimestampWithOffsetReply");

            ClearBuffer();

            return statusReponse;
        }

        /// <summary>
        /// Set Temporary Unlock Reply
        /// </summary>
        public StatusReponse? TemporaryUnlockReply()
        {
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(_buffer.ToArray(), 0x10, 0x41, 0x02, "TemporaryUnlockReply");

            ClearBuffer();

            return statusReponse;
        }

        /// <summary>
        /// Get Wi-Fi State Reply
        /// </summary>
        public GetWifiStateResponse? GetWifiStateReply()
        {

            byte[] temp = _buffer.ToArray();
            // Uses the length from the message itself, because the number and size of the strings
            // vary.
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(temp, 0x10, 0x51, DUint16(temp, 4), "GetWifiStateReply");

            if (!statusReponse.Status.Succeeded())
            {
                return new GetWifiStateResponse
                {
                    ResponseStatus = statusReponse
                };
            }

            // The 16-bit state at offset 8 is given to Enum.Parse as decimal text, so a number
            // with no named member still parses.
            var response = new GetWifiStateResponse { WifiState = Enum.Parse<WifiState>(DUint16(temp, 8).ToString()) };
            var position = 10;
            var stringBuffer = new List<string>();

            // Reads length-prefixed UTF-8 strings from offset 10 up to the last byte. For example,
            // a length byte of 4 at 10 is followed by text at 11–14, and the next length byte is
            // at 15.
            while (position < temp.Length - 1)
            {
                var len = DUint8(temp, position);
                if (position + 1 + len > temp.Length)
                {
                    // A string that would overrun the array makes the reply null and leaves the
                    // buffer in place.
                    return null;
                }

                stringBuffer.Add(DUTF8(temp, position + 1, len));

                position = position + len + 1;
            }

            // Five strings are required and are mapped in order to SSID, IP address, netmask,
            // gateway and error; any extra strings are ignored.
            if (stringBuffer.Count < 5)
            {
                return null;
            }

            response.Ssid = stringBuffer[0];
            response.IpAddress = stringBuffer[1];
            response.Netmask = stringBuffer[2];
            response.Gateway = stringBuffer[3];
            response.Error = stringBuffer[4];

            ClearBuffer();

            return response;
        }

        /// <summary>
        /// Enable Wi-Fi State Notifications
        /// </summary>
        public StatusReponse? EnableWiFiStateNotificationsReply()
        {
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(_buffer.ToArray(), 0x10, 0x61, 0x02, "EnableWiFiStateNotificationsReply");

            ClearBuffer();

            return statusReponse;
        }

        /// <summary>
        /// Get Wi-Fi State Notification
        /// </summary>
        public StatusReponse? WiFiStateChangedNotification()
        {
            // Although named a notification, it is checked like the status-only replies with a
            // length of 0x02.
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(_buffer.ToArray(), 0x10, 0x62, 0x02, "WiFiStateChangedNotification");

            ClearBuffer();

            return statusReponse;
        }


        /// <summary>
        /// Start Wi-Fi Scan Reply
        /// </summary>
        public StatusReponse? StartWiFiScanReply()
        {
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(_buffer.ToArray(), 0x10, 0x71, 0x02, "StartWiFiScanReply");

            ClearBuffer();

            return statusReponse;
        }

        /// <summary>
        /// Wi-Fi Scan Result Notification
        /// </summary>
        public WifiScanResultResponse? WiFiScanResultNotification()
        {

            var temp = _buffer.ToArray();
            // This notification has no status bytes, so it uses ValidatorsWithoutStatus and its
            // data starts at offset 6 instead of 8.
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsWithoutStatus(temp, 0x10, 0x72, DUint16(temp, 4), "WiFiScanResultNotification");

            if (!statusReponse.Status.Succeeded())
            {
                return new WifiScanResultResponse
                {
                    ResponseStatus = statusReponse
                };
            }

            WifiScanResultResponse response = new();
            int position = 6;
            // Layout: a length byte at 6, the SSID, a signed RSSI byte, then a channel byte. With
            // length 4 the SSID is at 7–10, RSSI at 11 and channel at 12, so at least 13 bytes are
            // needed, which is what position + len + 3 tests.
            int len = DUint8(temp, position);
            if (position + len + 3 > temp.Length)
            {
                return null;
            }
            response.NetworkSSID = DUTF8(temp, position + 1, len);
            position += len;
            // RSSI is read as signed, so 0xC4 becomes -60.
            response.Rssi = DSint8(temp, position + 1);
            response.Channel = DUint8(temp, position + 2);

            ClearBuffer();

            return response;
        }

        public StatusReponse? WiFiScanCompleteNotification()
        {
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(_buffer.ToArray(), 0x10, 0x73, 0x02, "WiFiScanCompleteNotification");

            ClearBuffer();

            return statusReponse;
        }

        public StatusReponse? ClearPMConfigReply()
        {
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(_buffer.ToArray(), 0x10, 0xA1, 0x02, "ClearPMConfigReply");

            ClearBuffer();

            return statusReponse;
        }

        public EvseStateResponse? GetEVSEStateReply()
        {

            var temp = _buffer.ToArray();
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(temp, 0x10, 0xB1, 0x03, "GetEVSEStateReply");

            // When the status is BUSY, the same bytes are read again as a general error reply, and
            // that reply's status is returned in place of the BUSY one.
            if (!statusReponse.Status.Succeeded())
            {
                //BUSY is a valid GetEVSEStateReply 
                if (statusReponse.Status == StatusCode.BUSY)
                {
                    // GeneralErrorReply validates the buffer with its own ids and clears it. The
                    // BUSY path therefore clears the buffer, while the other failure path below
                    // does not.
                    StatusReponse generalStatusReponse = GeneralErrorReply();

                    return new EvseStateResponse
                    {
                        ResponseStatus = generalStatusReponse
                    };
                }

                return new EvseStateResponse
                {
                    ResponseStatus = statusReponse
                };
            }

            var response = new EvseStateResponse();

            // The state byte at offset 8 goes through Enum.Parse of its decimal text.
            EVSEState newState = EVSEStateReader(DUint8(temp, 8));

            response = new EvseStateResponse
            {
                State = newState
            };

            ClearBuffer();

            return response;
        }

        public NetworkDeviceStateResponse? GetNetworkDeviceStateReply()
        {

            var temp = _buffer.ToArray();
            var payloadLenght = DUint16(temp, 4);

            // The length check uses the value read from the message, because the attribute strings
            // vary in length.
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(temp, 0x13, 0x21, payloadLenght, "GetNetworkDeviceStateReply");

            if (!statusReponse.Status.Succeeded())
            {
                return new NetworkDeviceStateResponse
                {
                    ResponseStatus = statusReponse
                };
            }

            // String attributes run from offset 8 up to the last byte, and at least eleven are
            // required in the order listed below. Too few makes the method return null without
            // clearing the buffer.
            List<string> Attributes = SplitString8Attributes(temp, 8, (temp.Length - 1));

            if (Attributes.Count < 11)
            {
                return null;
            }

            var NetworkDevice = new NetworkDeviceStateDto(
                       Attributes[0], //IccId
                       Attributes[1], //EvseMac
                       Attributes[2], //EvseIp
                       Attributes[3], //EvseGw
                       Attributes[4], //EvseMask
                       Attributes[5], //EvseOutgoingIp
                       Attributes[6], //EvseMqttClientId
                       Attributes[7], //LteNOperator
                       Attributes[8], //LteAPN
                       Attributes[9], //LteNRegStatus
                       Attributes[10] //LteIp
                );

            ClearBuffer();

            return new NetworkDeviceStateResponse
            {
                NetworkDeviceStateDto = NetworkDevice
            };

        }

        /// <summary>
        /// Splits consecutive length-prefixed UTF-8 strings, starting at positionFirstString8 and
        /// stopping before lenString8Attributes. A zero length gives an empty string and moves on
        /// one byte. A string that would overrun the array ends the scan early, keeping what was
        /// already read. Example: 03 'a' 'b' 'c' 00 02 'x' 'y' gives "abc", "", "xy".
        /// </summary>
        private static List<string> SplitString8Attributes(byte[] temp, int positionFirstString8, int lenString8Attributes)
        {
            var stringBuffer = new List<string>();
            for (int position = positionFirstString8; position < lenString8Attributes; position++)
            {
                var len = DUint8(temp, position);
                if (position + 1 + len > temp.Length)
                {
                    break;
                }
                if (len > 0)
                {
                    var attribute = DUTF8(temp, position + 1, len);
                    stringBuffer.Add(attribute);
                    // Moves onto the last text byte so the loop's increment reaches the next
                    // length byte.
                    position = position + len;
                }
                else
                {
                    stringBuffer.Add(string.Empty);
                }
            }
            return stringBuffer;
        }

        public GetChargeSessionStartTimeResponse? GetChargeSessionStartTimeReply()
        {

            byte[] temp = _buffer.ToArray();
            // 0x06 is two status bytes plus the 32-bit time at offset 8.
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(temp, 0x10, 0xC1, 0x06, "GetChargeSessionStartTimeReply");

            if (!statusReponse.Status.Succeeded())
            {
                return new GetChargeSessionStartTimeResponse
                {
                    ResponseStatus = statusReponse
                };
            }

            var response = new GetChargeSessionStartTimeResponse();

            // A 32-bit count of seconds since the Unix epoch. DateTime.UnixEpoch is in UTC, so
            // 86400 gives exactly one day after the epoch, in UTC.
            var chargeSessionStartTime = DUint32(temp, 8);

            var epoch = DateTime.UnixEpoch;

            response.sessionStartTime = epoch.AddSeconds(chargeSessionStartTime);

            ClearBuffer();

            return response;
        }

        public ChargingSessionInstResponse? GetChargingSessionInstDataReply()
        {

            byte[] temp = _buffer.ToArray();
            // 0x0C covers two status bytes, a 16-bit power at 8 and two 32-bit values at 10 and
            // 14.
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(temp, 0x10, 0xD1, 0x0C, "GetChargingSessionInstDataReply");

            if (!statusReponse.Status.Succeeded())
            {
                return new ChargingSessionInstResponse
                {
                    ResponseStatus = statusReponse
                };
            }

            ChargingSessionInstResponse response = new()
            {
                InstChargePower = DUint16(temp, 8),
                ChargeTime = DUint32(temp, 10),
                ChargeEnergy = DUint32(temp, 14)
            };

            ClearBuffer();

            return response;
        }

        /// <summary>
        /// Temporary Unlock With User ID Reply
        /// </summary>
        public StatusReponse? TemporaryUnlockWithUserIdReply()
        {
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(_buffer.ToArray(), 0x10, 0xE1, 0x02, "TemporaryUnlockWithUserIdReply");

            ClearBuffer();

            return statusReponse;
        }

        /// <summary>
        /// Set Day Access Time Slots Reply
        /// </summary>
        public StatusReponse? SetDayAccessTimeSlotsReply()
        {
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(_buffer.ToArray(), 0x10, 0xF1, 0x02, "SetDayAccessTimeSlotsReply");

            ClearBuffer();

            return statusReponse;
        }

        /// <summary>
        /// Get Day Access Time Slots Reply
        /// </summary>
        public GetDayAccessTimeSlotResponse? GetDayAccessTimeSlotsReply()
        {
            var temp = _buffer.ToArray();
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(temp, 0x11, 0x01, DUint16(temp, 4), "GetDayAccessTimeSlotsReply");

            if (!statusReponse.Status.Succeeded())
            {
                return new GetDayAccessTimeSlotResponse
                {
                    ResponseStatus = statusReponse
                };
            }

            var payloadLenght = DUint16(temp, 4);
            // A declared length above 14, which is two status bytes plus three 4-byte slots, is
            // rejected with null and the buffer is left as it is.
            if (payloadLenght > 14)
            {
                return null;
            }

            var response = new GetDayAccessTimeSlotResponse
            {
                DayAccessTimeSlotsConfigDtos = []
            };

            // Each slot is four bytes: start hour, start minute, stop hour, stop minute. With a
            // declared length of 14 the message is 21 bytes, slots sit at 8, 12 and 16, and the
            // loop ends when i reaches 20, the last byte.
            int i = 8;
            while (i < temp.Length - 1)
            {
                response.DayAccessTimeSlotsConfigDtos.Add(new DayAccessTimeSlotsConfigDto
                {
                    StartHours = DUint8(temp, i++),
                    StartMinutes = DUint8(temp, i++),
                    StopHours = DUint8(temp, i++),
                    StopMinutes = DUint8(temp, i++),
                });
            }

            ClearBuffer();

            return response;
        }


        public StatusReponse? SetAppVersionReply()
        {
            var statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(_buffer.ToArray(), 0x11, 0x21, 0x02, "SetAppVersionReply");
            ClearBuffer();
            return statusReponse;
        }

        /// <summary>
        /// Set Standalone Static Mode Config Reply
        /// </summary>
        public StatusReponse? SetStandaloneStaticModeConfigReply()
        {
            var statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(_buffer.ToArray(), 0x11, 0x31, 0x02, "SetStandaloneStaticModeConfigReply");

            ClearBuffer();

            return statusReponse;
        }

        public GetStandaloneStaticModeConfigReplyResponse? GetStandaloneStaticModeConfigReply()
        {

            byte[] temp = _buffer.ToArray();
            // 0x06 is two status bytes plus the 32-bit limit read at offset 8.
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(temp, 0x11, 0x41, 0x06, "GetStandaloneStaticModeConfigReply");

            if (!statusReponse.Status.Succeeded())
            {
                return new GetStandaloneStaticModeConfigReplyResponse
                {
                    ResponseStatus = statusReponse
                };
            }

            var response = new GetStandaloneStaticModeConfigReplyResponse();

            response.SCCLimit = DUint32(temp, 8);

            ClearBuffer();

            return response;
        }

        /// <summary>
        /// Set Master Mode Config V2 Reply
        /// </summary>
        public StatusReponse? SetMasterModeConfigV2Reply()
        {
            var statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(_buffer.ToArray(), 0x12, 0x31, 0x02, "SetMasterModeConfigV2Reply");

            ClearBuffer();

            return statusReponse;
        }

        /// <summary>
        /// Get Master Mode Config V2 Reply
        /// </summary>
        public MasterModeConfigResponse? GetMasterModeConfigV2Reply()
        {

            byte[] temp = _buffer.ToArray();
            // 27 = 2 status bytes + three phase bytes + five 32-bit values + a flag byte + a count
            // byte, which matches the reads from offset 8 to 32.
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(temp, 0x12, 0x41, 27, "GetMasterModeConfigV2Reply");

            if (!statusReponse.Status.Succeeded())
            {
                return new MasterModeConfigResponse
                {
                    ResponseStatus = statusReponse
                };
            }

            var response = new MasterModeConfigResponse();
            // Phase bytes are cast straight to ACPhaseLineID, so unnamed numbers pass through
            // unchanged.
            response.SupplyGridPhaseConnectedToEVSEL1 = (ACPhaseLineID)DUint8(temp, 8);
            response.SupplyGridPhaseConnectedToEVSEL2 = (ACPhaseLineID)DUint8(temp, 9);
            response.SupplyGridPhaseConnectedToEVSEL3 = (ACPhaseLineID)DUint8(temp, 10);
            response.GridTotalPower = DUint32(temp, 11);
            response.GridMaxCurrentL1 = DUint32(temp, 15);
            response.GridMaxCurrentL2 = DUint32(temp, 19);
            response.GridMaxCurrentL3 = DUint32(temp, 23);
            response.ThreePhaseGridMaxImbalance = DUint32(temp, 27);
            response.IsDynamicLoadManagementOn = DBool(temp, 31);
            response.ExternalSlavesNum = DUint8(temp, 32);

            ClearBuffer();

            return response;
        }

        public StatusReponse? SetSlaveModeConfigV2Reply()
        {
            var statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(_buffer.ToArray(), 0x12, 0x51, 0x02, "SetSlaveModeConfigV2Reply");

            ClearBuffer();

            return statusReponse;
        }

        public StatusReponse? SetSelfConsumptionModeConfigReply()
        {
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(_buffer.ToArray(), 0x12, 0x91, 0x02, "SetSelfConsumptionModeConfigReply");

            ClearBuffer();

            return statusReponse;
        }

        /// <summary>
        /// Get Local Master Static Mode Config Reply
        /// </summary>
        public LocalMasterStaticModeConfigResponse? GetLocalMasterStaticModeConfigReply()
        {

            byte[] temp = _buffer.ToArray();
            // 6 is two status bytes plus the 32-bit available power at offset 8.
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(temp, 0x16, 0x11, 6, "GetLocalMasterStaticModeConfigReply");

            if (!statusReponse.Status.Succeeded())
            {
                return new LocalMasterStaticModeConfigResponse
                {
                    ResponseStatus = statusReponse
                };
            }

            var response = new LocalMasterStaticModeConfigResponse();

            response.LocalMasterStaticAvailablePower = DUint32(temp, 8);
            ClearBuffer();

            return response;
        }

        public StatusReponse? SuspendChargingSessionReply()
        {
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(_buffer.ToArray(), 0x12, 0x71, 0x02, "SuspendChargingSessionReply");

            ClearBuffer();

            return statusReponse;
        }

        public StatusReponse? SetDoubleThingsboardTokenReply()
        {
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(_buffer.ToArray(), 0x14, 0x01, 0x02, "SetDoubleThingsboardTokenReply");

            ClearBuffer();

            return statusReponse;
        }

        //0x81
        public StatusReponse? ResumeChargingSessionReply()
        {
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(_buffer.ToArray(), 0x12, 0x81, 0x02, "ResumeChargingSessionReply");

            ClearBuffer();

            return statusReponse;
        }

        //0x81
        /// <summary>
        /// Set Standalone Dynamic Mode Config Reply
        /// </summary>
        public StatusReponse? SetStandaloneDynamicModeConfigReply()
        {
            var statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(_buffer.ToArray(), 0x11, 0x81, 0x02, "SetStandaloneDynamicModeConfigReply");

            ClearBuffer();

            return statusReponse;
        }

        //0x91
        /// <summary>
        /// Get Standalone Dynamic Mode Config Reply
        /// </summary>
        public StandaloneDynamicModeConfigResponse? GetStandaloneDynamicModeConfigReply()
        {
            byte[] temp = _buffer.ToArray();
            // 0x08 = 2 status bytes + two flag bytes at 8 and 9 + one 32-bit power at 10.
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(temp, 0x11, 0x91, 0x08, "GetStandaloneDynamicModeConfigReply");

            if (!statusReponse.Status.Succeeded())
            {
                return new StandaloneDynamicModeConfigResponse
                {
                    ResponseStatus = statusReponse
                };
            }

            var response = new StandaloneDynamicModeConfigResponse();

            response.Photovoltaic = DBool(temp, 8);
            response.SupplyGrid3F = DBool(temp, 9);
            response.SupplyGridMaxPower = DUint32(temp, 10);

            ClearBuffer();

            return response;
        }

        public SelfConsumptionModeConfigResponse GetSelfConsumptionModeConfigReply()
        {
            var temp = _buffer.ToArray();
            // 0x07 = 2 status bytes + a flag byte at 8 + a 32-bit peak power starting at offset 9.
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(temp, 0x13, 0x01, 0x07, "GetSelfConsumptionModeConfigReply");

            if (!statusReponse.Status.Succeeded())
            {
                return new SelfConsumptionModeConfigResponse
                {
                    ResponseStatus = statusReponse
                };
            }

            var response = new SelfConsumptionModeConfigResponse()
            {
                SupplyGrid3F = DBool(temp, 8),
                PhotovoltaicPeakPower = DUint32(temp, 9)
            };

            ClearBuffer();

            return response;
        }



        public SlaveModeConfigResponse? GetSlaveModeConfigReply()
        {

            byte[] temp = _buffer.ToArray();
            // 0x06 covers two status bytes plus four single bytes, which are read by direct
            // indexing with the same effect as DUint8.
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(temp, 0x12, 0x61, 0x06, "GetSlaveModeConfigReply");

            if (!statusReponse.Status.Succeeded())
            {
                return new SlaveModeConfigResponse
                {
                    ResponseStatus = statusReponse
                };
            }

            var response = new SlaveModeConfigResponse()
            {
                SupplyGridPhaseConnectedToEVSEL1 = (ACPhaseLineID)temp[8],
                SupplyGridPhaseConnectedToEVSEL2 = (ACPhaseLineID)temp[9],
                SupplyGridPhaseConnectedToEVSEL3 = (ACPhaseLineID)temp[10],
                SlaveID = temp[11]
            };

            ClearBuffer();

            return response;
        }

        /// <summary>
        /// Get Supply Grid Current Reply
        /// </summary>
        public SupplyGridCurrentResponse? GetSupplyGridCurrentReply()
        {

            byte[] temp = _buffer.ToArray();
            // 26 = 2 status bytes + six 32-bit currents. The grid currents are read as signed and
            // can be negative, while the charging currents are read as unsigned.
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(temp, 0x12, 0x11, 26, "GetSupplyGridCurrentReply");

            if (!statusReponse.Status.Succeeded())
            {
                return new SupplyGridCurrentResponse
                {
                    ResponseStatus = statusReponse
                };
            }

            var response = new SupplyGridCurrentResponse
            {
                SupplyGridInstantCurrentL1 = DIint32(temp, 8),
                SupplyGridInstantCurrentL2 = DIint32(temp, 12),
                SupplyGridInstantCurrentL3 = DIint32(temp, 16),
                ChargingCurrentInstantL1 = DUint32(temp, 20),
                ChargingCurrentInstantL2 = DUint32(temp, 24),
                ChargingCurrentInstantL3 = DUint32(temp, 28)
            };

            ClearBuffer();

            return response;
        }

        public GetEVSEVerboseStateResponse? GetEVSEVerboseStateReply()
        {

            byte[] temp = _buffer.ToArray();
            // 0x05 = 2 status bytes + state, suspension reason and system error bytes, each
            // converted through Enum.Parse of its decimal text.
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(temp, 0x12, 0x21, 0x05, "GetEVSEVerboseStateReply");

            if (!statusReponse.Status.Succeeded())
            {
                return new GetEVSEVerboseStateResponse
                {
                    ResponseStatus = statusReponse
                };
            }

            var response = new GetEVSEVerboseStateResponse
            {
                State = EVSEStateReader(DUint8(temp, 8)),
                ChargeSuspReason = EVSEChargeSuspReasonReader(DUint8(temp, 9)),
                SystemError = EVSESystemErrorReader(DUint8(temp, 10))
            };

            ClearBuffer();

            return response;
        }



        public StatusReponse? GeneralErrorReply()
        {
            // Validates the buffer as a general error reply with ids 0xFF and 0xF1 and clears it
            // whatever the result. GetEVSEStateReply also uses this for a BUSY status.
            StatusReponse statusReponse = _bleMessageValidatorsService.ValidatorsAndPayloadStatusReader(_buffer.ToArray(), 0xFF, 0xF1, 0x02, "GeneralErrorReply");

            ClearBuffer();

            return statusReponse;
        }

        /// <summary>
        /// Checks itself that byte 0 is 3 and byte 1 is 8, then maps the big-endian 16-bit code at
        /// bytes 2–3 to a fixed message written to error. If the header does not match, error
        /// describes the mismatch and the buffer is kept. Otherwise error always ends up non-empty
        /// and the buffer is cleared.
        /// </summary>
        public void DecodeOTAError(out string error)
        {
            error = string.Empty;
            byte[] temp = _buffer.ToArray();

            int operationTypeID = DUint8(temp, 0);
            if (operationTypeID != 0x03)
            {
                error = $"Wrong OTA operation type, expected 3, found: {operationTypeID}";
                return;
            }

            int payloadID = DUint8(temp, 1);
            if (payloadID != 0x08)
            {
                error = $"Wrong OTA payload ID, expected 8, found: {payloadID}";
                return;
            }

            // For example, bytes 00 05 give code 5. The returned string is discarded, because the
            // helper already sets error by reference.
            OTAPayloadReader(DUint16BigEndian(temp, 2), ref error);
            ClearBuffer();
        }

        /// <summary>
        /// BitConverter reads in host byte order, little-endian on common platforms, so bytes 0E 00
        /// give 14. It throws if fewer than two bytes remain from 'from'.
        /// </summary>
        private static ushort DUint16(byte[] temp, int from)
        {
            return BitConverter.ToUInt16(temp, from); //from - from + 1
        }
        /// <summary>
        /// Copies two bytes and reverses them before converting, so on a little-endian host the
        /// first byte is the high byte: 01 02 gives 258.
        /// </summary>
        private static ushort DUint16BigEndian(byte[] temp, int from)
        {
            return BitConverter.ToUInt16(temp.Skip(from).Take(2).Reverse().ToArray(), 0);
        }

        /// <summary>
        /// Four bytes in host order; on a little-endian host 10 27 00 00 gives 10000.
        /// </summary>
        private static uint DUint32(byte[] temp, int from)
        {
            return BitConverter.ToUInt32(temp, from); //from - from + 3
        }

        /// <summary>
        /// Signed variant of DUint32; FF FF FF FF gives -1.
        /// </summary>
        private static int DIint32(byte[] temp, int from)
        {
            return BitConverter.ToInt32(temp, from); //from - from + 3
        }

        private static byte DUint8(byte[] temp, int from)
        {
            return temp[from];
        }

        /// <summary>
        /// Reinterprets the byte as two's complement, so 0xFF gives -1.
        /// </summary>
        private static sbyte DSint8(byte[] temp, int from)
        {
            return (sbyte)temp[from];
        }

        /// <summary>
        /// Any nonzero byte counts as true.
        /// </summary>
        private static bool DBool(byte[] temp, int from)
        {
            return temp[from] != 0;
        }

        /// <summary>
        /// Decodes count bytes starting at 'from'. The string-reading loops check this range before
        /// they call it.
        /// </summary>
        private static string DUTF8(byte[] temp, int from, int count)
        {
            return Encoding.UTF8.GetString(temp, from, count);
        }

        /// <summary>
        /// Tells if the received message is complete or not.
        /// </summary>
        public bool IsMessageComplete()
        {
            // A message counts as complete once it holds the 6-byte header, the payload length
            // from bytes 4–5, and one more byte. With a declared length of 2 it needs 9 bytes.
            var currentBytes = _buffer.ToArray();

            // With fewer than 6 bytes, the length field itself has not arrived yet.
            if (currentBytes.Length < HeaderLength)
            {
                return false;
            }

            // Extra bytes beyond the required total still count as complete and stay in the buffer
            // for the decoder to read.
            if ((currentBytes.Length >= HeaderLength) && (currentBytes.Length < DUint16(currentBytes, 4) + (HeaderLength + 1)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clear Buffer
        /// </summary>
        public void ClearBuffer()
        {
            // Truncating to zero also moves the stream position back to 0, so the next Enqueue
            // writes from the start, and the allocated capacity is kept.
            _buffer.SetLength(0);
        }

        /// <summary>
        /// Enum.Parse on decimal text accepts any number that fits, so a value with no named member
        /// is returned as it is rather than failing.
        /// </summary>
        private static EVSEState EVSEStateReader(ushort state)
        {
            return Enum.Parse<EVSEState>(state.ToString());
        }
        private static EVSEChargeSuspReason EVSEChargeSuspReasonReader(ushort state)
        {
            return Enum.Parse<EVSEChargeSuspReason>(state.ToString());
        }
        private static EVSESystemErrors EVSESystemErrorReader(ushort state)
        {
            return Enum.Parse<EVSESystemErrors>(state.ToString());
        }


        /// <summary>
        /// Maps codes 1–11 to fixed messages, with 9 and every unlisted code sharing the same
        /// generic text. The message is both stored in error and returned.
        /// </summary>
        private static string OTAPayloadReader(ushort errCode, ref string error)
        {
            var result = errCode switch
            {
                1 => "Persa la connessione tra i due microcontrollori (esp32 e stm32)",
                2 => "Timeout su risposta attesa da stm32",
                3 => "Trascorso troppo tempo dall’ingresso dell’EVSE in safe mode",
                4 => "Errore nel protocollo di trasmissione dei file in download da smartphone a esp32",
                5 => "Trascorso troppo tempo dall’inizio del download dei file su EVSE",
                6 => "Errore nell’avvio del download dei file su EVSE",
                7 => "Errore nell’installazione della nuova immagine dell’esp32",
                8 => "Trascorso troppo tempo dall’inizio dell’upload del file verso il microcontrollore principale (stm32)",
                9 => "Errore sconosciuto",
                10 => "Errore nell’avvio del trasferimento del file da esp32 a stm32",
                11 => "Errore nel protocollo di trasmissione del file in upload da esp32 a stm32",
                _ => "Errore sconosciuto",
            };
            error = result;
            return result;
        }
    }
}
