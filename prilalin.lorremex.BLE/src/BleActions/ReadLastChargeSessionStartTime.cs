/*
 * Performs the first step of a two-step read of the last charge session. It decodes the session
 * start time reply. On success it seeds a ChargeSessionDto with the user id and start time and
 * passes it to IBleService.ReadLastChargeSessionInstDataAsync, which fetches the instantaneous
 * data. Nothing is published from here on success. Failures send the device error text, and
 * exceptions take the StopEvents path.
 */
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions.Contracts;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.repositories.Extensions;
using Plugin.BLE.Abstractions.EventArgs;

namespace prilalin.lorremex.BLE.BleActions
{
    class ReadLastChargeSessionStartTime : BaseAction
    {
        readonly IBleService _bleService;
        /// <summary>
        /// Copied into the new DTO so that the follow-up read carries the user along.
        /// </summary>
        readonly string _userId;

        public ReadLastChargeSessionStartTime(IDevice device, ISendMessages sender, IBleService bleService,
                                                    string userId, IMainThread mainThread, ILogger logger)
                                                    : base(device, sender, mainThread, logger)
        {
            _bleService = bleService;
            _userId = userId;
        }

        protected override async void OnConfigurationIndicationCharOnValueUpdated(object? sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                var configurationChunk = args.Characteristic.Value;
                Decoder.Enqueue(configurationChunk);

                // Every chunk is logged as comma-joined hex, such as "0A,FF". An empty chunk makes
                // Aggregate throw, which ends in the catch.
                _logger.LogDebug("{@Title} {@Bytes}", nameof(ReadLastChargeSessionStartTime), configurationChunk.Select(x => x.ToString("X2")).Aggregate((x, y) => x + "," + y));

                if (!Decoder.IsMessageComplete())
                {
                    _logger.LogDebug("Continue reading ...");
                    return;
                }

                var response = Decoder.GetChargeSessionStartTimeReply();

                if (!response.ResponseStatus.Status.Succeeded())
                {
                    await StopServiceAsync();
                    SendErrorMessage(response.ResponseStatus.ErrorMessage!);
                    _logger.LogError("{@Method} {@Message}", nameof(Decoder.GetChargingSessionInstDataReply), response.ResponseStatus.ErrorMessage);
                    return;
                }

                // Only UserId and StartTime are set here. The remaining session fields are filled
                // in by the instantaneous-data read.
                var chargeSessionDto = new ChargeSessionDto 
                                        { 
                                            UserId = _userId, 
                                            StartTime = response.sessionStartTime 
                                        };

                // The follow-up read is started only after StopServiceAsync has completed for this
                // action.
                await StopServiceAsync();
                await _bleService.ReadLastChargeSessionInstDataAsync(chargeSessionDto);
            }
            catch (System.Exception ex)
            {
                _logger.LogError("{@Exception}", ex);
                StopEvents();
                SendErrorMessage(ex.Message);
            }
        }
    }
}
