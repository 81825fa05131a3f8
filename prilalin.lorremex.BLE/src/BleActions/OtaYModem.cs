/*
 * Streams prepared firmware packets to the device using XModem-style one- or two-byte replies on
 * the transfer characteristic. A C starts the transfer with packet 0, each ACK advances to the
 * next packet, and a NAK resends the current one. Once the entry at index Count - 1 has been
 * written, the next ACK reports success. Progress is kept in one OtaProgressionDto that is sent
 * with each OTAPending message. An OTA error decoded from the configuration indication, an
 * unexpected reply, or a lost connection stops the events.
 */
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories;
using static vellevo.VelleVoEncoder;
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace prilalin.lorremex.BLE.BleActions;

internal class OtaYModem : BaseTransferOtaAction
{
    /// <summary>
    /// Packets are written one per reply in index order, and _packetCount holds the index of the
    /// packet last written.
    /// </summary>
    private readonly IList<byte[]> _bytesList;
    private int _currentPacketSent;
    /// <summary>
    /// Raised after the entry at index Count - 1 is written, so the ACK that follows is reported as
    /// success instead of causing another write.
    /// </summary>
    private bool _eotSent;
    private readonly OtaProgressionDto _otaProgression;
    private readonly IBleService _bleService;
    /// <summary>
    /// A value of -1 means no C has arrived yet. ACKs are ignored until a C sets this to 0.
    /// </summary>
    private int _packetCount = -1;

    public OtaYModem(IDevice device, ISendMessages sender, IBleService bleService, IList<byte[]> bytesList, IMainThread mainThread, ILogger logger)
        : base(device, sender, mainThread, logger)
    {
        _bytesList = bytesList;
        _otaProgression = new OtaProgressionDto(bytesList.Count);
        _bleService = bleService;
        _bleService.DeviceConnectionLost += BleService_DeviceConnectionLost;
    }

    protected override async void OnTransferReceiveCharacteristicOnValueUpdated(object sender,
        CharacteristicUpdatedEventArgs args)
    {
        try
        {
            var len = _bytesList.Count;
            var received = args.Characteristic.Value;
            _logger.LogDebug("OTA - Received TRANSFER - {Received}", BitConverter.ToString(received));

            // Replies longer than two bytes are reported in hex as errors. An empty reply makes
            // received[0] throw, which the catch block reports.
            if (received.Length <= 2)
            {
                _logger.LogDebug("OTA - Callback");

                var firstByte = received[0];
                var ack = new byte[] { (byte)xModemHeaders.ACK };
                var nak = new byte[] { (byte)xModemHeaders.NAK };
                var cByte = new byte[] { (byte)xModemHeaders.C };

                if (firstByte == ack[0] || firstByte == nak[0] || firstByte == cByte[0])
                {
                    // Uses _currentPacketSent before this reply updates it, rounded to three
                    // places; with 3 packets and one acknowledged, 1 / 3 gives 0.333.
                    var percentage = Math.Round((decimal) _currentPacketSent / len, 3);
                    _otaProgression.UpdateProgression(percentage);

                    if (_packetCount != -1 && firstByte == ack[0])
                    {
                        _logger.LogDebug("OTA - ACK received");

                        // Example with 3 packets: C writes index 0, the first ACK writes index 1,
                        // and the second writes index 2. Because 2 equals Count - 1, progress is
                        // set to 1 and _eotSent is raised. The third ACK then sends OTASuccessful.
                        _packetCount = _packetCount + 1;
                        _currentPacketSent = _packetCount;
                        SendMessage(BleMessages.OTAPending, _otaProgression);
                        _logger.LogDebug($"OTA - Sent packets: {percentage:P}");

                        if (_eotSent)
                        {
                            SendMessage(BleMessages.OTASuccessful);
                        }
                        else
                        {
                            _logger.LogDebug("Writing {Bytes}",
                                BitConverter.ToString(_bytesList.ElementAt(_packetCount)));
                            await WriteTransferAsync(_bytesList[_packetCount]);
                            if (_currentPacketSent == len - 1)
                            {
                                _otaProgression.UpdateProgression(1);
                                SendMessage(BleMessages.OTAPending, _otaProgression);

                                _logger.LogDebug("OTA - eot");
                                _eotSent = true;
                            }
                        }
                    }
                    else if (firstByte == nak[0])
                    {
                        // A NAK resends the packet at the current index without advancing.
                        _logger.LogDebug("OTA - NAK received");

                        _logger.LogDebug("Writing {Bytes}",
                            BitConverter.ToString(_bytesList.ElementAt(_packetCount)));
                        SendMessage(BleMessages.OTAPending, _otaProgression);
                        _logger.LogDebug($"OTA - Sent packets: {percentage:P}");
                        await WriteTransferAsync(_bytesList[_packetCount]);
                    }
                    else if (_packetCount == -1 && firstByte == cByte[0])
                    {
                        _logger.LogDebug("OTA - C received");

                        // A C is only acted on while _packetCount is -1; a later C matches no
                        // branch and is ignored.
                        _packetCount = 0;
                        _logger.LogDebug("Writing {Bytes}",
                            BitConverter.ToString(_bytesList.ElementAt(_packetCount)));
                        SendMessage(BleMessages.OTAPending, _otaProgression);
                        _logger.LogDebug($"OTA - Sent packets: {percentage:P}");
                        await WriteTransferAsync(_bytesList[_packetCount]);
                    }
                }
                else
                {
                    _logger.LogDebug("OTA - NO ACK, NAK or C received");
                    StopEvents();
                    SendErrorMessage("OTA - NO ACK, NAK or C received");
                }
            }
            else
            {
                _logger.LogDebug("OTA - bytes > 2");
                StopEvents();
                var bytesToHexText = received.Select(x => x.ToString("X2")).Aggregate((current, next) => current + "," + next);
                SendErrorMessage("OTA - bytes > 2 - " + bytesToHexText);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("{@Exception}", ex);
            StopEvents();
            SendErrorMessage(ex.Message);
        }
    }

    protected override void OnConfigurationIndicationCharOnValueUpdated(object sender,
        CharacteristicUpdatedEventArgs args)
    {
        try
        {
            var received = args.Characteristic.Value;
            Decoder.Enqueue(received);
            // During the transfer, configuration indications are only checked for an OTA error. If
            // no error is found, nothing happens.
            Decoder.DecodeOTAError(out var errorMessage);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                _logger.LogDebug("OTA ERROR - " + errorMessage);
                StopEvents();
                SendErrorMessage("OTA ERROR - " + errorMessage);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("{@Exception}", ex);
            StopEvents();
            SendErrorMessage(ex.Message);
        }
    }

    private void BleService_DeviceConnectionLost(object? sender, EventArgs e)
    {
        StopEvents();
    }
}
