/*
 * Turns charger commands into byte frames and firmware images into YModem packet lists. Framed
 * requests all pass through GetMessageBytes, which joins da 2e, the 16-bit command code, the
 * 16-bit payload length, the payload and one CRC-8 byte computed over everything before it.
 * Numbers go in BitConverter order, little-endian on the usual hosts, and strings go as one length
 * byte followed by the UTF-8 bytes. The three OTA command helpers return bare two-byte sequences
 * instead. The class keeps no fields, so its methods can be called in any order.
 */
namespace vellevo;

using System;
using System.Collections.Generic;
using System.Linq;
using prilalin.lorremex.common.BleModel.Dtos;
using vellevo.Protocol;
using vellevo.Utils;
using Request = vellevo.Protocol.Request;

public class VelleVoEncoder
{

    /// <summary>
    /// Raw two-byte command with no header, length field or CRC, unlike the framed requests built
    /// by GetMessageBytes.
    /// </summary>
    public byte[] FwBundleRequest()
    {
        return new byte[] {
            0x02, 0x06
        };
    }

    /// <summary>
    /// Also unframed; differs from the other two OTA commands only in its second byte.
    /// </summary>
    public byte[] EnterOTARequest()
    {
        return new byte[] { 0x02, 0x01 };
    }

    public byte[] OTAPDURequest()
    {
        return new byte[] { 0x02, 0x03 };
    }

    /// <summary>
    /// For example, command 0x1000 gives da 2e 00 10 00 00 followed by the CRC-8 of those six bytes
    /// on a little-endian host.
    /// </summary>
    private byte[] MessageWithEmptyPayload(UInt16 command)
    {
        return GetMessageBytes(command, []);
    }
    private byte[] MessageWithPayload(UInt16 command, byte[] payloadBytes)
    {
        return GetMessageBytes(command, payloadBytes);
    }
    /// <summary>
    /// The result is 7 bytes plus the payload: 2 header, 2 command, 2 length, the payload, and 1
    /// CRC byte.
    /// </summary>
    private byte[] GetMessageBytes(ushort command, byte[] payloadBytes)
    {
        var headBytes = HeadBytes();
        // Command code 0x1020 is written 20 10, low byte first, on little-endian hosts.
        var commandBytes = BitConverter.GetBytes(command);
        // The length field is 16 bits, so the payload has to stay below 65536 bytes to be
        // described correctly.
        var payloadLenBytes = BitConverter.GetBytes((UInt16)payloadBytes.Length);
        // This is a lazy Concat chain; ToArray, Count and Append below each enumerate it again, so
        // it is rebuilt from the same arrays each time.
        var messageNoCrc = headBytes
            .Concat(commandBytes)
            .Concat(payloadLenBytes)
            .Concat(payloadBytes);

        // The CRC-8 covers header, command, length and payload, and is appended as the single last
        // byte.
        var crc = Calc_CRC_8(messageNoCrc.ToArray(), messageNoCrc.Count());

        return messageNoCrc.Append(crc).ToArray();
    }

    public byte[] GetFullVersionRequest()
    {
        return MessageWithEmptyPayload(0x1002);
    }

    public byte[] GetVersionRequest()
    {
        return MessageWithEmptyPayload(0x1000);
    }

    /// <summary>
    /// The payload is just each requested code as 16 bits in the given order, so N parameters give
    /// 2N bytes and none gives an empty payload; aliases share codes, so WifiSsid and
    /// WiFiNetworkSSID both send 04 00.
    /// </summary>
    public byte[] GetParametersRequest(params ParameterName[] parameters)
    {
        var payloadBytes = parameters.SelectMany<ParameterName, byte>(x => BitConverter.GetBytes((UInt16)x)).ToArray();

        return MessageWithPayload(0x1020, payloadBytes);
    }

    /// <summary>
    /// Each entry is written as a 16-bit code, one type byte, then the value bytes chosen by the
    /// type. Entries follow each other with no count or separator. For example, Autostart (code 1)
    /// as U8 with value 2 gives 01 00 02 02.
    /// </summary>
    public byte[] SetParametersRequest(GetParametersResponse.ParameterItem[] parameters)
    {
        var payloadBytes = new List<byte>();

        for (var i = 0; i < parameters.Length; i++)
        {
            var paramCodeBytes = BitConverter.GetBytes((UInt16)parameters[i].Parameter);
            // The switch compares this byte, so enum aliases such as UInt8 or Bool fall into the
            // same case as U8 or Boolean.
            var valueTypeByte = (byte)parameters[i].Type;
            var valueAsBytes = new List<byte>();
            // U8 and Boolean take 1 byte, U16 takes 2 bytes, and U32, I32 and F32 take 4 bytes.
            // String8 takes a length byte plus the UTF-8 bytes. Any other type adds no value bytes,
            // so only code and type are sent.
            switch (valueTypeByte)
            {
                case (byte)VariantTypes.U8:
                    // The cast unboxes, so Data has to hold a boxed byte here; a boxed int throws
                    // InvalidCastException, and the same holds for each case below with its own
                    // type.
                    valueAsBytes.Add((byte)parameters[i].Data);
                    break;
                case (byte)VariantTypes.Boolean:
                    valueAsBytes.Add(EBool((bool)parameters[i].Data));
                    break;
                case (byte)VariantTypes.String8:
                    var v = EUTF8((string)parameters[i].Data);
                    // The length is one byte counted in UTF-8 bytes, not characters, so "é" counts
                    // as 2 and the string must fit in 255 bytes.
                    var v0 = (byte)(v.Length);
                    valueAsBytes.Add(v0);
                    valueAsBytes.AddRange(v);
                    break;
                case (byte)VariantTypes.U32:
                    valueAsBytes.AddRange(EU32((UInt32)parameters[i].Data));
                    break;
                case (byte)VariantTypes.U16:
                    valueAsBytes.AddRange(BitConverter.GetBytes((UInt16)parameters[i].Data));
                    break;
                case (byte)VariantTypes.I32:
                    valueAsBytes.AddRange(BitConverter.GetBytes((Int32)parameters[i].Data));
                    break;
                case (byte)VariantTypes.F32:
                    valueAsBytes.AddRange(BitConverter.GetBytes((float)parameters[i].Data));
                    break;
                default:
                    break;
            }

            // The code and type byte are written even when the default case added no value bytes.
            payloadBytes.AddRange(paramCodeBytes);
            payloadBytes.Add(valueTypeByte);
            payloadBytes.AddRange(valueAsBytes);
        }

        return MessageWithPayload(0x1010, payloadBytes.ToArray());
    }

    /// <summary>
    /// SpecifyKind relabels the value as UTC without converting it, so its wall-clock fields are
    /// sent as if they were UTC; fields reading one hour past the Unix epoch give 3600. The seconds
    /// are narrowed to a signed 32-bit int, giving a 4-byte payload.
    /// </summary>
    public byte[] SetTimestampRequest(DateTime timestamp)
    {
        var payloadBytes = BitConverter.GetBytes((int)((DateTimeOffset)DateTime.SpecifyKind(timestamp, DateTimeKind.Utc)).ToUnixTimeSeconds());

        return MessageWithPayload(0x1030, payloadBytes);
    }

    /// <summary>
    /// The payload is six bytes: the same 4-byte seconds value as SetTimestampRequest, then the
    /// host local zone's UTC offset at that moment in minutes as a two's-complement 16-bit value,
    /// so daylight saving is included.
    /// </summary>
    public byte[] SetTimestampWithOffset(DateTime timestamp)
    {
        var v0 = (int)((DateTimeOffset)DateTime.SpecifyKind(timestamp, DateTimeKind.Utc)).ToUnixTimeSeconds();
        // unchecked keeps negative offsets as their 16-bit pattern; +60 minutes gives 3c 00 and
        // -300 gives d4 fe.
        var v1 = unchecked((UInt16)(int)TimeZoneInfo.Local.GetUtcOffset(timestamp).TotalMinutes);
        var payloadBytes = BitConverter.GetBytes(v0).Concat(BitConverter.GetBytes(v1)).ToArray();

        return MessageWithPayload(0x1032, payloadBytes);
    }

    public byte[] TemporaryUnlockRequest()
    {
        return MessageWithEmptyPayload(0x1040);
    }

    public byte[] GetWifiStateRequest()
    {
        return MessageWithEmptyPayload(0x1050);
    }

    public byte[] EnableWiFiStateNotificationsRequest(bool enable)
    {
        // One-byte payload: 1 enables, 0 disables.
        var enableByte = (byte)(enable ? 1 : 0);
        var payloadBytes = new byte[] { enableByte };

        return MessageWithPayload(0x1060, payloadBytes);
    }

    public byte[] StartWiFiScanRequest()
    {
        return MessageWithEmptyPayload(0x1070);
    }

    public byte[] ClearPMConfigRequest()
    {
        return MessageWithEmptyPayload(0x10A0);
    }

    public byte[] GetEVSEStateRequest()
    {
        return MessageWithEmptyPayload(0x10B0);
    }

    /// <summary>
    /// Sends the enum member's name in lower case, not its number, behind a one-byte length; a
    /// member named Abc would go as 03 then the bytes of "abc". ToLower follows the current
    /// culture.
    /// </summary>
    public byte[] GetNetworkDeviceStateRequest(NetworkDeviceId networkDeviceId)
    {
        var networkDeviceNameBytes = EUTF8(networkDeviceId.ToString().ToLower());
        var networkDeviceLenByte = (byte)(networkDeviceNameBytes.Length);

        var payloadBytes = new byte[] { networkDeviceLenByte }
            .Concat(networkDeviceNameBytes).ToArray();

        return MessageWithPayload(0x1320, payloadBytes);
    }

    /// <summary>
    /// The user id goes as one length byte plus its UTF-8 bytes, and a null userID makes GetBytes
    /// throw. The next two requests use the same payload and differ only in the command code.
    /// </summary>
    public byte[] GetChargeSessionStartTimeRequest(string userID)
    {
        var padUserIdBytes = EUTF8(userID);
        var padUserIdLenByte = (byte)(padUserIdBytes.Length);

        var payloadBytes = new byte[] { padUserIdLenByte }
            .Concat(padUserIdBytes)
            .ToArray();

        return MessageWithPayload(0x10C0, payloadBytes);
    }

    public byte[] GetChargeSessionInstDataRequest(string userID)
    {
        var padUserIdBytes = EUTF8(userID);
        var padUserIdLenByte = (byte)(padUserIdBytes.Length);
        
        var payloadBytes = new byte[] { padUserIdLenByte}
            .Concat(padUserIdBytes)
            .ToArray();

        return MessageWithPayload(0x10D0, payloadBytes);
    }

    public byte[] TemporaryUnlockWithUserIdRequest(string userID)
    {
        var padUserIdBytes = EUTF8(userID);
        var padUserIdLenByte = (byte)(padUserIdBytes.Length);

        var payloadBytes = new byte[] { padUserIdLenByte }
            .Concat(padUserIdBytes)
            .ToArray();

        return MessageWithPayload(0x10E0, payloadBytes);
    }

    /// <summary>
    /// The payload is 1 + 4n bytes for n slots: the day byte, then start hour, start minute, stop
    /// hour and stop minute for each slot. For example, Monday with 08:00 to 12:30 gives 01 08 00
    /// 0c 1e. With no slots, only the day byte is sent.
    /// </summary>
    public byte[] SetDayAccessTimeSlotsRequest(DayOfWeek day, IEnumerable<DayAccessTimeSlotsConfigDto> accessConfigs)
    {
        // fw supports only 3 access configurations for a day
        if (accessConfigs.Count() > 3)
        {
            throw new Exception("You cannot set more than 3 access configurations");
        }

        var payloadBytes = new List<byte>();
        // first byte is the DayOfTheWeek, that we keep as an int, in STM logic convention
        payloadBytes.Add((byte)day);

        foreach (var accessConfig in accessConfigs)
        {
            payloadBytes.Add((byte)accessConfig.StartHours);
            payloadBytes.Add((byte)accessConfig.StartMinutes);
            payloadBytes.Add((byte)accessConfig.StopHours);
            payloadBytes.Add((byte)accessConfig.StopMinutes);
        }

        return MessageWithPayload(0x10F0, payloadBytes.ToArray());
    }

    public byte[] GetDayAccessTimeSlotsRequest(DayOfWeek day)
    {
        // first byte is the DayOfTheWeek, that we keep as an int, in STM logic convention
        var payloadBytes = new byte[] { (byte)day };

        return MessageWithPayload(0x1100, payloadBytes);
    }

    public byte[] GetOCPPStateRequest()
    {
        return MessageWithEmptyPayload(0x1110);
    }

    /// <summary>
    /// Six-byte payload of major, minor and fix as 16-bit values in that order; 1.2.3 gives 01 00
    /// 02 00 03 00.
    /// </summary>
    public byte[] SetAppVersionRequest(UInt16 major, UInt16 minor, UInt16 fix)
    {
        var payloadBytes = new List<byte>();

        payloadBytes.AddRange(BitConverter.GetBytes(major));
        payloadBytes.AddRange(BitConverter.GetBytes(minor));
        payloadBytes.AddRange(BitConverter.GetBytes(fix));

        return MessageWithPayload(0x1120, payloadBytes.ToArray());
    }

    public byte[] SetStandaloneStaticModeConfigRequest(UInt32 SCCLimit)
    {
        // Four-byte payload holding the limit as an unsigned 32-bit value.
        var payloadBytes = EU32(SCCLimit);

        return MessageWithPayload(0x1130, payloadBytes);
    }

    public byte[] GetStandaloneStaticModeConfigRequest()
    {
        return MessageWithEmptyPayload(0x1140);
    }

    public byte[] GetSelfConsumptionModeConfigRequest()
    {
        return MessageWithEmptyPayload(0x1300);
    }

    public byte[] GetLocalMasterStaticModeConfigRequest()
    {
        return MessageWithEmptyPayload(0x1610);
    }

    /// <summary>
    /// Fixed 25-byte payload, in exactly the order the fields are added: three phase bytes for L1
    /// to L3, five 32-bit values (total power, max current for L1, L2 and L3, max imbalance), a
    /// dynamic load management flag byte, and the external slave count byte.
    /// </summary>
    public byte[] SetMasterModeConfigV2Request(MasterModeConfigResponse masterModeConfigResponse)
    {
        var payload = new List<byte>();
        payload.Add((byte)masterModeConfigResponse.SupplyGridPhaseConnectedToEVSEL1);
        payload.Add((byte)masterModeConfigResponse.SupplyGridPhaseConnectedToEVSEL2);
        payload.Add((byte)masterModeConfigResponse.SupplyGridPhaseConnectedToEVSEL3);
        payload.AddRange(EU32(masterModeConfigResponse.GridTotalPower));
        payload.AddRange(EU32(masterModeConfigResponse.GridMaxCurrentL1));
        payload.AddRange(EU32(masterModeConfigResponse.GridMaxCurrentL2));
        payload.AddRange(EU32(masterModeConfigResponse.GridMaxCurrentL3));
        payload.AddRange(EU32(masterModeConfigResponse.ThreePhaseGridMaxImbalance));
        payload.Add(EBool(masterModeConfigResponse.IsDynamicLoadManagementOn));
        payload.Add(masterModeConfigResponse.ExternalSlavesNum);

        return MessageWithPayload(0x1230, payload.ToArray());
    }

    public byte[] GetMasterModeConfigV2Request()
    {
        return MessageWithEmptyPayload(0x1240);
    }

    /// <summary>
    /// Four-byte payload: the three phase bytes, then the slave id.
    /// </summary>
    public byte[] SetSlaveModeConfigV2Request(SlaveModeConfigResponse slaveModeConfigRequest)
    {
        var payload = new List<byte>();
        payload.Add((byte)slaveModeConfigRequest.SupplyGridPhaseConnectedToEVSEL1);
        payload.Add((byte)slaveModeConfigRequest.SupplyGridPhaseConnectedToEVSEL2);
        payload.Add((byte)slaveModeConfigRequest.SupplyGridPhaseConnectedToEVSEL3);
        payload.Add((byte)slaveModeConfigRequest.SlaveID);

        return MessageWithPayload(0x1250, payload.ToArray());
    }


    /// <summary>
    /// Five-byte payload: the three-phase flag, then the photovoltaic peak power as 32 bits.
    /// </summary>
    public byte[] SetSelfConsumptionModeConfigRequest(Request.SelfConsumptionModeConfigRequest selfConsumptionModeConfigRequest)
    {
        var payload = new List<byte>();

        payload.Add(EBool(selfConsumptionModeConfigRequest.SupplyGrid3F));
        payload.AddRange(EU32(selfConsumptionModeConfigRequest.PhotovoltaicPeakPower));
        return MessageWithPayload(0x1290, payload.ToArray());
    }

    /// <summary>
    /// Six-byte payload: the photovoltaic flag, the three-phase flag, then the maximum grid power
    /// as 32 bits.
    /// </summary>
    public byte[] SetStandaloneDynamicModeConfigRequest(StandaloneDynamicModeConfigResponse standaloneDynamicModeConfig)
    {
        var payload = new List<byte>();
        payload.Add(EBool(standaloneDynamicModeConfig.Photovoltaic));
        payload.Add(EBool(standaloneDynamicModeConfig.SupplyGrid3F));
        payload.AddRange(EU32(standaloneDynamicModeConfig.SupplyGridMaxPower));

        return MessageWithPayload(0x1180, payload.ToArray());
    }

    public byte[] GetStandaloneDynamicModeConfigRequest()
    {
        return MessageWithEmptyPayload(0x1190);
    }

    public byte[] GetSlaveModeConfigRequest()
    {
        return MessageWithEmptyPayload(0x1260);
    }

    public byte[] GetSupplyGridCurrentRequest()
    {
        return MessageWithEmptyPayload(0x1210);
    }

    public byte[] GetEVSEVerboseStateRequest()
    {
        return MessageWithEmptyPayload(0x1220);
    }

    /// <summary>
    /// Two length-prefixed UTF-8 strings back to back, primary first; tokens "ab" and "c" give 02
    /// 61 62 01 63. Each token must fit in 255 bytes.
    /// </summary>
    public byte[] SetDoubleThingsboardTokenRequest(Request.SetDoubleThingsboardTokenRequest setDoubleThingsboardTokenRequest)
    {
        var payload = new List<byte>();

        var primaryThingsboardTokenBytes = EUTF8(setDoubleThingsboardTokenRequest.ThingsboardTokenPrimaryBoard);
        var primaryThingsboardTokenLength = (byte)(primaryThingsboardTokenBytes.Length);

        var secondaryThingsboardTokenBytes = EUTF8(setDoubleThingsboardTokenRequest.ThingsboardTokenSecondaryBoard);
        var secondaryThingsboardTokenLength = (byte)(secondaryThingsboardTokenBytes.Length);

        var primaryThingsboardPayloadBytes = new byte[] { primaryThingsboardTokenLength }
            .Concat(primaryThingsboardTokenBytes).ToArray();
        var secondaryThingsboardPayloadBytes = new byte[] { secondaryThingsboardTokenLength }
            .Concat(secondaryThingsboardTokenBytes).ToArray();

        payload.AddRange(primaryThingsboardPayloadBytes);
        payload.AddRange(secondaryThingsboardPayloadBytes);

        return MessageWithPayload(0x1400, payload.ToArray());
    }

    /// <summary>
    /// The payload is a force flag byte, the 8-byte session id, then the length-prefixed user id; a
    /// 5-byte user id gives 1 + 8 + 1 + 5 = 15 bytes. ResumeChargingSessionRequest uses the same
    /// layout with command 0x1280.
    /// </summary>
    public byte[] SuspendChargingSessionRequest(Request.SuspendChargingSessionRequest suspendChargingSessionRequest)
    {
        var payload = new List<byte>();

        payload.Add(EBool(suspendChargingSessionRequest.ForceOperation));
        payload.AddRange(EI64(suspendChargingSessionRequest.SessionId));

        var padUserId = EUTF8(suspendChargingSessionRequest.UserId);
        var userIdLenByte = (byte)(padUserId.Length);
        var userIdPayload = new byte[] { userIdLenByte }
            .Concat(padUserId).ToArray();

        payload.AddRange(userIdPayload);

        return MessageWithPayload(0x1270, payload.ToArray());
    }

    public byte[] ResumeChargingSessionRequest(Request.ResumeChargingSessionRequest suspendChargingSessionRequest)
    {
        var payload = new List<byte>();

        payload.Add(EBool(suspendChargingSessionRequest.ForceOperation));
        payload.AddRange(EI64(suspendChargingSessionRequest.SessionId));

        var padUserId = EUTF8(suspendChargingSessionRequest.UserId);
        var userIdLenByte = (byte)(padUserId.Length);

        var userIdPayload = new byte[] { userIdLenByte }.Concat(padUserId).ToArray();
        payload.AddRange(userIdPayload);

        return MessageWithPayload(0x1280, payload.ToArray());
    }

    /// <summary>
    /// Returns the STM32 packets first and the ESP32 packets after them. Only the ESP32 list ends
    /// with the empty header packet. Each stream is read from its current position, and each has to
    /// yield at least one byte, since createYModemArray reads chunk 0.
    /// </summary>
    public IList<byte[]> YModemPacket(Stream stStream, Stream espStream, int mtu)
    {
        if (mtu <= 0)
        {
            throw new Exception("MTU in update OTA cannot be 0 or less");
        }

        // The first chunk's length sets the data size of every packet in that file. A file shorter
        // than mtu therefore gets packets sized to the file, and that size must exceed the file
        // name length.
        var packetsDataSTM = SplitFileInChunks(stStream, mtu);
        var packetsDataESP = SplitFileInChunks(espStream, mtu);

        var allPacketArray = createYModemArray(packetsDataSTM, "STM32.sfb");
        var allESPPacketArray = createYModemArray(packetsDataESP, "ESP32.bin", true);

        return allPacketArray.Concat(allESPPacketArray).ToArray();
    }

    /// <summary>
    /// Builds one file's packets. First comes a header packet numbered 0 holding the name, a zero
    /// byte, the decimal size and a space. Then one packet per chunk, numbered from 1. Then a
    /// single EOT byte, and optionally the closing empty header. Every full packet is 0x1A-padded
    /// and ends with the CRC16 of its data area.
    /// </summary>
    private List<byte[]> createYModemArray(Dictionary<int, byte[]> dataMap, string fileName, bool lastFile = false)
    {
        var payloadLength = dataMap[0].Length;             //Lenght of rapresentative fields of packet
        // Three leading bytes (STX, number, complement) plus two CRC bytes; 128-byte chunks give
        // 133-byte packets.
        var packetLength = payloadLength + 5;

        var packetCount = dataMap.Count;
        var allPacketArray = new List<byte[]>();

        // The sum of all chunk lengths is the file size, written in the header as decimal ASCII;
        // chunks of 128 and 40 bytes give "168".
        var totalDataLength = dataMap.Sum(value =>
        {
            return value.Value.Count();
        });

        string dataLenString = totalDataLength.ToString();

        if (payloadLength <= 0)
        {
            throw new Exception("The payload lenght must be a positive integer");
        }
        if (fileName.Length >= payloadLength)
        {
            throw new Exception("The filename is too long, max PAYLOADLENGHT characters");
        }

        byte[] datapacket;
        //HEADER (first packet)

        datapacket = new byte[packetLength];
        // Bytes not written below stay 0x1A, and the CRC is computed over this padding too.
        Array.Fill<byte>(datapacket, (byte)xModemHeaders._1A);
        byte[] crcArray;
        datapacket[0] = (byte)xModemHeaders.STX;
        // Block number 0 with complement 0xff marks the header packet.
        datapacket[1] = (byte)0x00;
        datapacket[2] = 0xff;

        var filenameLen = 0;
        for (var j = 0; j < fileName.Length; j++)
        { //Filling the header with the filename (stating from the first data field of the packet)
            // With "STM32.sfb" this fills bytes 3 to 11; for a 168-byte file, the zero goes at 12,
            // "168" at 13 to 15 and the space at 16.
            datapacket[(j + 3)] = ((byte)fileName[j]);
            filenameLen++;
        }

        var headerLen = 3 + filenameLen;
        datapacket[headerLen] = (byte)0x00; //Filling the zero incoming byte's header
        headerLen++;

        for (int j = 0; j < dataLenString.Length; j++)
        {
            datapacket[(headerLen)] = ((byte)dataLenString[j]); //Filling the header with the lenght of the whole data
            headerLen++;
        }

        // A space ends the size field; the rest of the data area keeps the 0x1A padding.
        datapacket[headerLen] = (byte)0x20;

        var dataArrayCRC = datapacket.Skip(3) //Skip first 3 bytes (STX + packet number + its complement)
            .Take(datapacket.Length - 2 - 3).ToArray(); //Trim the byte array to cancel the CRC-code (-2) and the 3 leading bytes (-3)

        // CRC16.CRC returns the low byte first on little-endian hosts, so writing index 1 before 0
        // puts the CRC high byte first.
        crcArray = CRC16.CRC(dataArrayCRC, dataArrayCRC.Length);

        datapacket[packetLength - 2] = crcArray[1]; //Filling last 2 bytes of the packet with CRC information
        datapacket[packetLength - 1] = crcArray[0];

        allPacketArray.Add(datapacket);

        //DATA PACKETS

        foreach (var kv in dataMap)
        {
            // Only the last chunk may be shorter than the first; any other length mismatch aborts
            // the whole build.
            if (payloadLength != kv.Value.Length && kv.Key != packetCount - 1)
            {
                throw new Exception("The data in the map is inconsisntent, the arrays have different lenghts!");
            }

            datapacket = new byte[packetLength];
            Array.Fill<byte>(datapacket, (byte)xModemHeaders._1A);

            datapacket[0] = 0x02;
            // Data blocks start at 1 because 0 is the header. The byte cast wraps, so the 256th
            // data packet is numbered 0 with complement ff, and number 3 gets complement fc.
            datapacket[1] = (byte)(kv.Key + 1);
            datapacket[2] = (byte)(255 - (kv.Key + 1));
            var retData = 3;
            // A short last chunk leaves its tail as 0x1A; 40 data bytes in a 128-byte slot leave
            // 88 padding bytes.
            foreach (var b in kv.Value)
            {
                datapacket[retData++] = b;
            }

            var cutData = datapacket.Skip(3) //Skip first 3 bytes (STX + packet number + its complement)
                .Take(datapacket.Length - 2 - 3).ToArray(); //Trim the byte array to cancel the CRC-code (-2) and the 3 leading bytes (-3)

            crcArray = CRC16.CRC(cutData, cutData.Length);

            datapacket[packetLength - 2] = crcArray[1]; //Filling last 2 bytes of the packet with CRC information
            datapacket[packetLength - 1] = crcArray[0];

            allPacketArray.Add(datapacket);
        }

        // A single EOT byte, not a full packet, ends each file.
        allPacketArray.Add(new byte[] { (byte)xModemHeaders.EOT });

        //If it is the last file of FOTA, an additional empty header packet closes the sequence:

        if (lastFile)
        {
            datapacket = new byte[packetLength];
            Array.Fill<byte>(datapacket, (byte)xModemHeaders._1A);
            datapacket[0] = (byte)xModemHeaders.STX;
            datapacket[1] = (byte)0x00;
            datapacket[2] = 0xff;
            // The empty name is the only content; the rest of the data area stays 0x1A and is
            // still covered by the CRC.
            datapacket[3] = (byte)0x00;

            var dataArrayCRCEmpty = datapacket.Skip(3) //Skip first 3 bytes (STX + packet number + its complement)
                .Take(datapacket.Length - 2 - 3).ToArray(); //Trim the byte array to cancel the CRC-code (-2) and the 3 leading bytes (-3)

            crcArray = CRC16.CRC(dataArrayCRCEmpty, dataArrayCRCEmpty.Length);

            datapacket[packetLength - 2] = crcArray[1]; //Filling last 2 bytes of the packet with CRC information
            datapacket[packetLength - 1] = crcArray[0];

            allPacketArray.Add(datapacket);

        }
        return allPacketArray;
    }


    /// <summary>
    /// Reads mtu-sized buffers into keys 0, 1, 2 and so on. A 300-byte stream with mtu 128 gives
    /// 128, 128 and 44 bytes. A 256-byte stream gives two full chunks, then a zero-byte read ends
    /// the loop. An empty stream gives an empty map.
    /// </summary>
    private static Dictionary<int, byte[]> SplitFileInChunks(Stream stStream, int mtu)
    {
        var result = new Dictionary<int, byte[]>();

        int i = 0;
        while (true)
        {
            var buffer = new byte[mtu];
            var c = stStream.Read(buffer, 0, mtu);
            if (c == 0)
            {
                break;
            }
            // Copying trims the buffer to the bytes actually read, so the last chunk is shorter
            // rather than zero-padded.
            var shadow = new byte[c];
            Array.Copy(buffer, shadow, c);
            result.Add(i, shadow);

            // The first read shorter than mtu is treated as the end of the stream, and nothing
            // further is read.
            if (c < mtu)
            {
                break;
            }
            else
            {
                i++;
            }
        }
        return result;
    }


    /// <summary>
    /// Value encoders shared by the request builders; numbers follow BitConverter, which uses host
    /// byte order, and booleans become 1 or 0.
    /// </summary>
    private static byte EBool(bool value) => (byte)(value ? 1 : 0);
    private static byte[] EUTF8(string value) => System.Text.Encoding.UTF8.GetBytes(value);
    private static byte[] EU32(UInt32 value) => BitConverter.GetBytes(value);
    private static byte[] EI64(Int64 value) => BitConverter.GetBytes(value);
    /// <summary>
    /// Frame start written ahead of every message built by GetMessageBytes.
    /// </summary>
    private static byte[] HeadBytes()
    {
        return new byte[] { 0xda, 0x2e };
    }

    /// <summary>
    /// Calculate the CRC8
    /// </summary>
    /// <returns>The CRC8 value.</returns>
    /// <param name="addr">Address.</param>
    /// <param name="len">Length.</param>
    public static byte Calc_CRC_8(byte[] addr, int len)
    {
        // Reflected CRC-8 with polynomial 0x31 (0x8C bit-reversed), taking bits least significant
        // first. There is no final XOR and the register starts at 0, so an empty input gives 0.
        // len may cover just a prefix of addr.
        byte crc8 = 0;
        byte data;

        for (var i = 0; i < len; i++)
        {
            data = addr[i];

            for (var j = 0; j < 8; j++)
            {
                /* Remember, ^ is a XOR operator. Also "lsb" means "least significant bit". */
                var fb_bit = (byte)((crc8 ^ data) & 0x01); /* Calculate the feedback bit as the lsb of the state XOR data */

                crc8 >>= 1; /* Shift the state one bit to the right */

                if (fb_bit > 0) crc8 ^= 0x8C; /* If the bit is set, then update the state with the appropriate data */

                data >>= 1; /* Shift the data one bit to the right */

            }
        }
        return crc8;
    }

    public enum ACPhaseLineID
    {
        Unconnected = 0,
        PhaseL1 = 1,
        PhaseL2 = 2,
        PhaseL3 = 3
    }

    public enum AutoStartModes
    {
        Off = 0,
        On = 1,
        Scheduled = 2,
        // Names the BLE layer uses for the modes above.
        NoAutostart = Off,
        Autostart = On,
        Scheduling = Scheduled
    }

    /// <summary>
    /// Numbering matches System.DayOfWeek, so a cast between the two keeps the same day.
    /// </summary>
    public enum DaysOfTheWeek
    {
        Sunday = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 3,
        Thursday = 4,
        Friday = 5,
        Saturday = 6
    }

    public enum EVSEOperatingModes
    {
        StandaloneStaticMode = 0,
        MasterMode = 1,
        SlaveMode = 2,
        StandaloneDynamicMode = 3,
        SelfConsumptionMode = 4
    }

    public enum ExternallyManagedModes
    {
        Off = 0,
        ScheduledCharging = 1,
        SmartTariff = 2
    }

    /// <summary>
    /// Codes travel as 16-bit values in GetParametersRequest and SetParametersRequest. Aliases
    /// share their target's value, so ToString on a shared value can print any of its names.
    /// </summary>
    public enum ParameterName
    {
        Autostart = 1,
        Arera = 2,
        WiFiEnabled = 3,
        WiFiNetworkSSID = 4,
        WiFiNetworkPassword = 5,
        EVSEIsThreePhase = 6,
        LastParameterWriteTimestamp = 7,
        ThingsboardToken = 8,
        AutoUpgrade = 9,
        OCPPOn = 10,
        OCPPLink = 11,
        IsInItaly = 12,
        OCPPId = 13,
        EVSEOperatingMode = 14,
        TelmeVo = 15,
        MaxInstallationCurrent = 22,
        IEC61851Mode2On = 23,
        ExternallyManagedMode = 24,
        ThreePhaseAutoSwitchOn = 26,
        SupplyGridCurrentExtendedRangeSensorOn = 27,
        DryContactConfig = 28,
        MaxExternalChargingCurrent = 29,
        NetworkScenario = 25,
        // Names the BLE layer uses for the parameters above.
        AutoStart = Autostart,
        AreraEnabled = Arera,
        WifiActive = WiFiEnabled,
        WifiEnabled = WiFiEnabled,
        WifiSsid = WiFiNetworkSSID,
        WifiSSID = WiFiNetworkSSID,
        WifiPassword = WiFiNetworkPassword,
        Timestamp = LastParameterWriteTimestamp,
        ThingsBoardToken = ThingsboardToken,
        SocketToken = ThingsboardToken,
        AutoUpdate = AutoUpgrade,
        OcppMode = OCPPOn,
        OcppServer = OCPPLink,
        OcppServerConnectionLink = OCPPLink,
        OcppId = OCPPId,
        OcppStationId = OCPPId,
        OperationMode = EVSEOperatingMode,
        OperatingMode = EVSEOperatingMode,
        InstallationMaxCurr = MaxInstallationCurrent,
        OnMode2 = IEC61851Mode2On,
        WallboxScenario = NetworkScenario,
        CableLck12 = ThreePhaseAutoSwitchOn,
        CableLck34 = SupplyGridCurrentExtendedRangeSensorOn,
        CtBoxExtendedRangeSensorOn = SupplyGridCurrentExtendedRangeSensorOn,
        DryContact = DryContactConfig,
        DryContactMode = DryContactConfig,
        ExternalChargingCurrent = MaxExternalChargingCurrent,
        MaxRechargePower = MaxExternalChargingCurrent,
        // Parameters with no code above.
        CommandBySerial = 30,
        Scheduling = 31,
        Therm2 = 32,
        EmsTherm2 = 33,
        EnergyManagement = 34,
        OtaPsEnable12 = 35,
        OtaPsEnable34 = 36,
        OcppRoamingToken = 37,
        ServerLink = 38
    }

    /// <summary>
    /// Written as the type byte after each parameter code in SetParametersRequest; it decides how
    /// many value bytes follow.
    /// </summary>
    public enum VariantTypes
    {
        Boolean = 1,
        U8 = 2,
        U16 = 3,
        U32 = 4,
        I32 = 5,
        F32 = 6,
        String8 = 7,
        // Names the BLE layer uses for the types above.
        Bool = Boolean,
        UInt8 = U8,
        UInt16 = U16,
        String = String8
    }

    /// <summary>
    /// YModem control bytes; the encoder writes STX, EOT and the 0x1A padding, and C (0x43) is the
    /// byte a receiver sends to ask for CRC mode.
    /// </summary>
    public enum xModemHeaders
    {
        SOH = 0x01,
        STX = 0x02,
        EOT = 0x04,
        ACK = 0x06,
        NAK = 0x15,
        ETB = 0x17,
        CAN = 0x18,
        _1A = 0x1A,
        C = 0x43
    }
}
