/*
 * Gathers notification chunks in the Decoder until a complete Wi-Fi state reply is in, then
 * forwards it. A failed status is sent with the device's own error text. A success copies the
 * state, SSID, IP address, netmask, gateway and error into a WifiStateDto sent as WifiStateRead.
 * StopServiceAsync is awaited before either outcome goes out. An exception, including the one
 * thrown for an incomplete reply, calls StopEvents and sends the exception message.
 */
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories.Extensions;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.BLE.BleActions;

/// <summary>
/// Reads the Wi-Fi state of the charger: the connection state, the network it is on and its
/// addresses.
/// </summary>
public class ReadWifiState : BaseAction
{
    public ReadWifiState(IDevice device, ISendMessages sender, IMainThread mainThread, ILogger logger) : base(device, sender, mainThread, logger)
    {
    }

    protected override async void OnConfigurationIndicationCharOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
    {
        try
        {
            var configurationChunk = args.Characteristic.Value;
            Decoder.Enqueue(configurationChunk);
            // A partial reply returns here; the bytes already received stay buffered in the
            // Decoder for the next notification.
            if (!Decoder.IsMessageComplete())
            {
                _logger.LogDebug("Continue reading Wifi state");
                return;
            }

            // The decoder gives null when the reply holds fewer strings than it needs.
            var response = Decoder.GetWifiStateReply() ?? throw new InvalidOperationException("Incomplete GetWifiStateReply");
            if (!response.ResponseStatus.Status.Succeeded())
            {
                await StopServiceAsync();
                SendErrorMessage(response.ResponseStatus.ErrorMessage!);
                _logger.LogError("{@Method} {@Message}", nameof(Decoder.GetWifiStateReply), response.ResponseStatus.ErrorMessage);
                return;
            }

            _logger.LogDebug("Read Wifi state complete");
            await StopServiceAsync();
            // Error is copied even on success, so the receiver gets any device error text
            // alongside a succeeded status.
            SendMessage(BleMessages.WifiStateRead, new WifiStateDto
            {
                WifiState = response.WifiState,
                Ssid = response.Ssid,
                IpAddress = response.IpAddress,
                Netmask = response.Netmask,
                Gateway = response.Gateway,
                Error = response.Error
            });
        }
        catch (Exception ex)
        {
            _logger.LogError("{@Exception}", ex);
            StopEvents();
            SendErrorMessage(ex.Message);
        }
    }
}
