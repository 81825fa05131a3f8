/*
 * Checks the frame format from both sides: a request built by VelleVoEncoder must pass
 * BLEMessageValidatorsService, a frame with a damaged CRC or a cut-off frame must fail it, and
 * replies built by the Reply helper must decode into a state or a station status.
 */
using prilalin.lorremex.common.BleModel;
using vellevo;
using Xunit;

namespace prilalin.lorremex.Tests;

public class VellevoProtocolTests
{
    private readonly VelleVoEncoder _encoder = new();
    private readonly BLEMessageValidatorsService _validators = new();

    [Fact]
    public void EncodedFrameIsAcceptedByTheValidation()
    {
        var frame = _encoder.SetAppVersionRequest(2, 3, 1);

        // Bytes 2–3 carry 0x20, 0x11 and bytes 4–5 the length 6, the same values the validator
        // below is given.
        Assert.Equal(new byte[] { 0xDA, 0x2E, 0x20, 0x11, 0x06, 0x00 }, frame[..6]);
        Assert.Equal(2, BitConverter.ToUInt16(frame, 6));
        // The last byte is the CRC-8 of every byte before it.
        Assert.Equal(VelleVoEncoder.Calc_CRC_8(frame, frame.Length - 1), frame[^1]);
        Assert.Equal(StatusCode.Success, _validators.ValidatorsWithoutStatus(frame, 0x11, 0x20, 6, "SetAppVersion").Status);
    }

    [Fact]
    public void DamagedOrShortFramesAreRefused()
    {
        var frame = _encoder.SetAppVersionRequest(2, 3, 1);
        // XOR with 0xFF flips every bit of the CRC byte, so it can no longer match.
        frame[^1] ^= 0xFF;
        var damaged = _validators.ValidatorsWithoutStatus(frame, 0x11, 0x20, 6, "SetAppVersion");
        Assert.Equal(StatusCode.PROTOCOLERR, damaged.Status);
        Assert.StartsWith("Wrong crc", damaged.ErrorMessage);

        // Five bytes do not even cover the six header bytes checked in the test above.
        var shortFrame = _validators.ValidatorsAndPayloadStatusReader(frame[..5], 0x11, 0x20, 6, "SetAppVersion");
        Assert.Equal(StatusCode.PROTOCOLERR, shortFrame.Status);
    }

    [Theory]
    [InlineData(0x0000, EVSEState.Charging)]
    [InlineData(0x1008, null)]
    public void DecoderReadsTheStateOrTheStationsStatus(ushort status, EVSEState? expected)
    {
        var decoder = VelleVoFactory.Decoder();
        // Every reply carries the Charging byte, so only the status word differs between the two
        // cases.
        decoder.Enqueue(Reply(0x10B1, status, (byte)EVSEState.Charging));

        var response = decoder.GetEVSEStateReply();

        // A null ResponseStatus counts as success, so status 0 passes whether the decoder leaves
        // it null or fills it in.
        Assert.Equal((StatusCode)status, response.ResponseStatus?.Status ?? StatusCode.Success);
        Assert.Equal(expected, response.State);
    }

    private static byte[] Reply(ushort command, ushort status, params byte[] data)
    {
        var frame = new List<byte> { 0xDA, 0x2E };
        frame.AddRange(BitConverter.GetBytes(command));
        // The length counts the two status bytes plus the data, so one data byte gives 3.
        frame.AddRange(BitConverter.GetBytes((ushort)(data.Length + 2)));
        frame.AddRange(BitConverter.GetBytes(status));
        frame.AddRange(data);
        // The CRC covers everything added so far and is appended as the final byte.
        frame.Add(VelleVoEncoder.Calc_CRC_8(frame.ToArray(), frame.Count));
        return frame.ToArray();
    }
}
