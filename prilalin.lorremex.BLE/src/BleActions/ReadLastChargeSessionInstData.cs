/*
 * Completes a charge session record supplied by the caller. It fills in charge time, delivered
 * energy and instantaneous power from the chunked instantaneous-data reply, then publishes the
 * same DTO as ChargeSessionInstInfoReadCompleted. ReadLastChargeSessionStartTime builds such a DTO
 * with UserId and StartTime and passes it to IBleService.ReadLastChargeSessionInstDataAsync. A
 * failing status sends the device error text instead of the DTO.
 */
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions.Contracts;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.repositories.Extensions;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.EventArgs;

namespace prilalin.lorremex.BLE.BleActions
{
    class ReadLastChargeSessionInstData : BaseAction
    {
        /// <summary>
        /// This DTO is changed in place, so the instance passed to the constructor is the one that
        /// gets published.
        /// </summary>
        readonly ChargeSessionDto _chargeSessionDto;

        public ReadLastChargeSessionInstData(IDevice device, ISendMessages sender, ChargeSessionDto chargeSessionDto,
                                            IMainThread mainThread, ILogger logger) : base(device, sender, mainThread, logger)
        {
            _chargeSessionDto = chargeSessionDto;
        }

        protected override async void OnConfigurationIndicationCharOnValueUpdated(object? sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                var configurationChunk = args.Characteristic.Value;
                Decoder.Enqueue(configurationChunk);

                // Every chunk is logged as comma-joined hex, for example "0A,FF", before the
                // completeness check.
                _logger.LogDebug("{@Title} {@Bytes}", nameof(ReadLastChargeSessionInstData), configurationChunk.Select(x => x.ToString("X2")).Aggregate((x, y) => x + "," + y));

                if (!Decoder.IsMessageComplete())
                {
                    _logger.LogDebug("Continue reading ...");
                    return;
                }

                var response = Decoder.GetChargingSessionInstDataReply();

                // The three fields are written before the status is checked, so they are set on
                // the DTO even when the reply then fails. ChargeTime is in seconds, so 90 becomes
                // 00:01:30.
                _chargeSessionDto.ChargeTime = TimeSpan.FromSeconds(response.ChargeTime);
                _chargeSessionDto.DeliveredEnergyAsWattHour = (int)response.ChargeEnergy;
                _chargeSessionDto.InstantPowerAsWatt = (decimal)response.InstChargePower;

                if (!response.ResponseStatus.Status.Succeeded())
                {
                    await StopServiceAsync();
                    _logger.LogError("{@Method} {@Message}", nameof(Decoder.GetChargingSessionInstDataReply), response.ResponseStatus.ErrorMessage);
                    SendErrorMessage(response.ResponseStatus.ErrorMessage!);
                    return;
                }

                await StopServiceAsync();
                // Stopping is awaited first, and then the DTO, which now has all its fields, is
                // sent.
                SendMessage(BleMessages.ChargeSessionInstInfoReadCompleted, _chargeSessionDto);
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
