/*
 * Collects notification chunks in the shared Decoder until a full parameters reply is in, then
 * reports the charger's server link. A reply whose status does not succeed is reported with the
 * fixed PayloadResponseFailure text, not the device's own message. A success sends ServerLinkRead
 * with a ReadServerLinkResponse. Both paths await StopServiceAsync before the message goes out,
 * while an exception calls StopEvents and sends the exception text.
 */
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories.Extensions;
using Microsoft.Extensions.Logging;
using static vellevo.VelleVoEncoder;

namespace prilalin.lorremex.BLE.BleActions;

/// <summary>
/// Reads the server link parameter of the charger.
/// </summary>
public class ReadServerLink : BaseAction
{
    /// <summary>
    /// Used only to name the charger in the debug log; it takes no part in decoding.
    /// </summary>
    private readonly string _serialNumber;

    public ReadServerLink(IDevice device, ISendMessages sender, string serialNumber, IMainThread mainThread, ILogger logger) : base(device, sender, mainThread, logger)
    {
        _serialNumber = serialNumber;
    }

    protected override async void OnConfigurationIndicationCharOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
    {
        try
        {
            var value = args.Characteristic.Value;
            // A reply can span several notifications, so the chunks build up in the Decoder across
            // calls and the handler returns until IsMessageComplete is true.
            Decoder.Enqueue(value);
            if (!Decoder.IsMessageComplete())
            {
                _logger.LogDebug("Continue reading server link");
                return;
            }

            var parametersResponse = Decoder.GetParametersReply();
            if (!parametersResponse.ResponseStatus.Status.Succeeded())
            {
                await StopServiceAsync();
                SendErrorMessage(BleDescriptions.PayloadResponseFailure.ToString());
                _logger.LogError("{@Method} {@Message}", nameof(Decoder.GetParametersReply), parametersResponse.ResponseStatus.ErrorMessage);
                return;
            }

            // A charger that does not know the parameter leaves it out of the reply: that reads
            // as no link.
            var serverLink = (string?)parametersResponse.Payload.SingleOrDefault(s => s.Parameter == ParameterName.ServerLink)?.Data ?? string.Empty;
            _logger.LogDebug("Server link of {@Serial} read", _serialNumber);
            await StopServiceAsync();
            SendMessage(BleMessages.ServerLinkRead, new ReadServerLinkResponse { ServerLink = serverLink });
        }
        catch (Exception ex)
        {
            _logger.LogError("{@Exception}", ex);
            StopEvents();
            SendErrorMessage(ex.Message);
        }
    }
}

/// <summary>
/// Payload of ServerLinkRead.
/// </summary>
public class ReadServerLinkResponse
{
    public string ServerLink { get; set; }
}
