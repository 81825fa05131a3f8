/*
 * Drives a Wi-Fi scan exchange that spans several frames. Every notification chunk is buffered in
 * the Decoder, and each completed frame is routed by the state held in _started and _frameCommand.
 * The first completed frame is always decoded as the start reply, whatever its command byte. After
 * that, a frame whose command is ScanResultNotification adds a network, and any other completed
 * frame is taken as the scan complete notification. Only that last frame ends the exchange:
 * StopServiceAsync is awaited, then either the error or a copy of the collected network list is
 * sent.
 */
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories.Extensions;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.BLE.BleActions;

/// <summary>
/// Runs a Wi-Fi scan on the charger. The start reply (0x1071) is followed by one result
/// notification (0x1072) per network seen and a scan complete notification (0x1073); the networks
/// are reported once the scan is complete.
/// </summary>
public class ScanWifi : BaseAction
{
    /// <summary>
    /// Compared with the byte read at offset 2 of a frame's first chunk, which is the low byte of
    /// the command, so 0x72 matches the 0x1072 result notification.
    /// </summary>
    private const byte ScanResultNotification = 0x72;

    private readonly List<WifiResultDto> _networks = new();
    /// <summary>
    /// Set once the start reply succeeds. After a failed start the handler stops the service and
    /// returns, so it stays false.
    /// </summary>
    private bool _started;
    private bool _newFrame = true;
    private byte _frameCommand;

    public ScanWifi(IDevice device, ISendMessages sender, IMainThread mainThread, ILogger logger) : base(device, sender, mainThread, logger)
    {
    }

    protected override async void OnConfigurationIndicationCharOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
    {
        try
        {
            var chunk = args.Characteristic.Value;
            // Each frame's command is in its first chunk (low byte at offset 2); the decoder
            // empties its buffer after every frame, so the next chunk starts a new one.
            if (_newFrame && chunk.Length > 2)
                _frameCommand = chunk[2];
            _newFrame = false;
            Decoder.Enqueue(chunk);
            if (!Decoder.IsMessageComplete())
            {
                _logger.LogDebug("Continue reading Wifi scan");
                return;
            }

            _newFrame = true;
            if (!_started)
            {
                var startReply = Decoder.StartWiFiScanReply();
                if (!startReply.Status.Succeeded())
                {
                    await StopServiceAsync();
                    SendErrorMessage(startReply.ErrorMessage);
                    _logger.LogError("{@Method} {@Message}", nameof(Decoder.StartWiFiScanReply), startReply.ErrorMessage);
                    return;
                }

                _started = true;
                return;
            }

            if (_frameCommand == ScanResultNotification)
            {
                var result = Decoder.WiFiScanResultNotification() ?? throw new InvalidOperationException("Incomplete WiFiScanResultNotification");
                // A null ResponseStatus yields null, and null == false is false, so a result
                // without a status counts as success. Only an explicit failure is dropped, and the
                // scan carries on.
                if (result.ResponseStatus?.Status.Succeeded() == false)
                {
                    Decoder.ClearBuffer();
                    _logger.LogError("{@Method} {@Message}", nameof(Decoder.WiFiScanResultNotification), result.ResponseStatus.ErrorMessage);
                    return;
                }

                // Empty SSIDs and repeats are skipped, so two results for the same SSID leave a
                // single entry.
                if (!string.IsNullOrEmpty(result.NetworkSSID) && _networks.All(n => n.Ssid != result.NetworkSSID))
                    _networks.Add(new WifiResultDto { Ssid = result.NetworkSSID });
                return;
            }

            var complete = Decoder.WiFiScanCompleteNotification();
            await StopServiceAsync();
            if (!complete.Status.Succeeded())
            {
                SendErrorMessage(complete.ErrorMessage);
                _logger.LogError("{@Method} {@Message}", nameof(Decoder.WiFiScanCompleteNotification), complete.ErrorMessage);
                return;
            }

            _logger.LogDebug("Wifi scan complete: {@Count} networks", _networks.Count);
            SendMessage(BleMessages.WifiScanRead, _networks.ToList());
        }
        catch (Exception ex)
        {
            _logger.LogError("{@Exception}", ex);
            StopEvents();
            SendErrorMessage(ex.Message);
        }
    }
}
