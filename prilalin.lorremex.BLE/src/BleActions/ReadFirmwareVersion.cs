/*
 * Reads the full firmware version reply, logs each raw chunk, and turns a successful reply into a
 * WallboxDto published as FwVersionReadCompleted. An incomplete payload is a cue to fall back: the
 * service is stopped and the basic version read is started through IBleService. Other failures
 * send either the FAIL_NOT_BOOTED_WRONG_ARG name or the fixed CHARACTERISTIC_FW_VERSION_INIT name.
 */
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.repositories.Extensions;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.common.Interfaces;

namespace prilalin.lorremex.BLE.BleActions
{
	class ReadFirmwareVersion : BaseAction
	{
		readonly string _serialNumber;
		/// <summary>
		/// Needed only to start the basic version read when the full reply comes back incomplete.
		/// </summary>
		readonly IBleService _bleService;

		public ReadFirmwareVersion(IDevice device, ISendMessages sender, IBleService bleService,
										string serialNumber, IMainThread mainThread, ILogger logger) : base(device, sender, mainThread, logger)
		{
			_serialNumber = serialNumber;
			_bleService = bleService;
		}

		protected override async void OnConfigurationIndicationCharOnValueUpdated(object? sender, CharacteristicUpdatedEventArgs args)
		{
			try
			{
				var configurationChunk = args.Characteristic.Value;
				// Each chunk is logged as comma-joined hex, so the bytes 0x01, 0xAB become
				// "01,AB". Aggregate without a seed throws on an empty chunk, and that exception
				// is handled by the catch.
				_logger.LogDebug("{@Title} {@Bytes}", "GetFullVersionReply Response", configurationChunk.Select(x => x.ToString("X2")).Aggregate((x, y) => x + "," + y));

                Decoder.Enqueue(configurationChunk);

				if (!Decoder.IsMessageComplete())
				{
					_logger.LogDebug("Continue reading fw version");
					return;
				}

				var responseSuccessfulChunk = Decoder.GetFullVersionReply();

				// This test precedes the Succeeded check, otherwise this status would surface as
				// an error instead of triggering the fallback.
				if (responseSuccessfulChunk.ResponseStatus.Status == StatusCode.FAIL_PAYLOAD_DATA_IS_INCOMPLETE)
				{
					await StopServiceAsync();
					// The fallback starts only after stopping has completed. This action sends no
					// message of its own on this path.
					await _bleService.ReadFwVersionBasicAsync();
                    return;
				}

                if (!responseSuccessfulChunk.ResponseStatus.Status.Succeeded())
				{
					await StopServiceAsync();

					string errorMessage = BleDescriptions.CHARACTERISTIC_FW_VERSION_INIT.ToString();

					if (responseSuccessfulChunk.ResponseStatus.Status == StatusCode.FAIL_NOT_BOOTED_WRONG_ARG)
					{
						errorMessage = common.BleModel.StatusCode.FAIL_NOT_BOOTED_WRONG_ARG.ToString();
					}

					SendErrorMessage(errorMessage);
					_logger.LogError("{@Method} {@Message}", nameof(Decoder.GetFullVersionReply), responseSuccessfulChunk.ResponseStatus.ErrorMessage);
					return;
				}

				_logger.LogDebug("Fw version reading complete");

				// Each version is written as Major.Minor.Patch, so 2, 1 and 7 give "2.1.7". A null
				// ESP32, HardwareVersion or STM32 throws NullReferenceException, which is reported
				// through the catch.
				var wb = new WallboxDto
				{
					SerialNumber = _serialNumber,
					WallboxAttribute = new WallboxAttributeDto
					{
						ESP32 = $"{responseSuccessfulChunk.ESP32!.Major}.{responseSuccessfulChunk.ESP32!.Minor}.{responseSuccessfulChunk.ESP32!.Patch}",
						HwVersion = $"{responseSuccessfulChunk.HardwareVersion!.Major}.{responseSuccessfulChunk.HardwareVersion!.Minor}.{responseSuccessfulChunk.HardwareVersion!.Patch}",
						StmVersion = $"{responseSuccessfulChunk.STM32!.Major}.{responseSuccessfulChunk.STM32!.Minor}.{responseSuccessfulChunk.STM32!.Patch}"
					}
				};
                
                await StopServiceAsync();
                SendMessage(BleMessages.FwVersionReadCompleted, wb);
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
