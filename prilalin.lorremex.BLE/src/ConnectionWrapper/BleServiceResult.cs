/*
 * Wraps the outcome of a charger operation as a state, an optional payload and an error text, and
 * builds these wrappers through one factory per payload type. Most factories copy their arguments
 * straight into a new result. A few compare the error text against known status or description
 * strings and replace the caller's state with a more specific one. Only the error-only string
 * factory and the Wi-Fi list factory set HasErrors; every other factory leaves it false, so
 * callers of those must read State. Each call returns a new object and no state is shared between
 * calls.
 */
using System.Collections.Generic;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.MessagesCenter;

namespace prilalin.lorremex.BLE.ConnectionWrapper
{
	/// <summary>
	/// Generic result whose Result carries the payload; it keeps its default when a factory
	/// supplies none.
	/// </summary>
	public class BleServiceResult<T>
	{
		public ChargerServiceState State { get; set; }
		public T? Result { get; set; }
		public bool HasErrors { get; set; }
		/// <summary>
		/// Defaults to empty, so it is not null unless a caller assigns null.
		/// </summary>
		public string ErrorMessage { get; set; } = string.Empty;
	}

	/// <summary>
	/// Payload-free counterpart holding the same status fields.
	/// </summary>
	public class BleServiceResult
	{
		public ChargerServiceState State { get; set; }
		public bool HasErrors { get; set; }
		public string ErrorMessage { get; set; } = string.Empty;
	}

	internal static class BleServiceResultUtility
	{
		/// <summary>
		/// Maps the error text to a state in a fixed order. Each known status string overrides the
		/// given state and forces HasErrors true. Otherwise the given state is kept and HasErrors
		/// comes from CheckBleErrors. Example: an empty message with CONNECTION_TIME_OUT_EXCEPTION
		/// returns that state with HasErrors true. A call with a state and one string binds here
		/// rather than to the result overload below, because this overload needs no default
		/// argument filled in.
		/// </summary>
		internal static BleServiceResult<string> GetResult(ChargerServiceState chargerServiceState, string errorMessage = "")
		{
			if (errorMessage == StatusCode.WIFI_SCAN_FAILED.ToString())
			{
				return new BleServiceResult<string>()
				{
					State = ChargerServiceState.WIFI_SCAN_TIMEOUT,
					ErrorMessage = errorMessage,
					HasErrors = true
				};
			}

			if (errorMessage == StatusCode.WIFI_AVAILABLE_SCAN_FAILED.ToString())
			{
				return new BleServiceResult<string>()
				{
					State = ChargerServiceState.WIFI_AVAILABLE_SCAN_TIMEOUT,
					ErrorMessage = errorMessage,
					HasErrors = true
				};
			}

			if (errorMessage == StatusCode.UPDATE_FAILED.ToString())
			{
				return new BleServiceResult<string>()
				{
					State = ChargerServiceState.UPDATE_FAILED_ERROR,
					ErrorMessage = errorMessage,
					HasErrors = true
				};
			}

			if (errorMessage == BleDescriptions.OCPP_INVALID_FORMAT.ToString())
			{
				return new BleServiceResult<string>()
				{
					State = ChargerServiceState.FORMAT_EXCEPTION,
					ErrorMessage = errorMessage,
					HasErrors = true
				};
			}

			// Result stays null on this path, since this overload takes no payload.
			return new BleServiceResult<string>() { State = chargerServiceState, ErrorMessage = errorMessage, HasErrors = CheckBleErrors(chargerServiceState) };
		}

		/// <summary>
		/// Only a connection timeout or a disconnect counts as an error. Every other state yields
		/// false, including scan or format states passed in directly with a different message.
		/// </summary>
		private static bool CheckBleErrors(ChargerServiceState chargerServiceState)
		{
			return chargerServiceState == ChargerServiceState.CONNECTION_TIME_OUT_EXCEPTION ||
				chargerServiceState == ChargerServiceState.DISCONNECTED_EXCEPTION;
		}

		/// <summary>
		/// HasErrors stays false whatever the state, and no error-text mapping is applied.
		/// </summary>
		internal static BleServiceResult GetResultWithoutPayload(ChargerServiceState chargerServiceState, string errorMessage = "")
		{
			return new BleServiceResult() { State = chargerServiceState, ErrorMessage = errorMessage };
		}

		/// <summary>
		/// Needs a state and two strings to be chosen over the error-only overload above.
		/// </summary>
		internal static BleServiceResult<string> GetResult(ChargerServiceState chargerServiceState, string result, string errorMessage = "")
		{
			return new BleServiceResult<string>() { Result = result, State = chargerServiceState, ErrorMessage = errorMessage };
		}

		internal static BleServiceResult<CtInfoBoxDto> GetResult(ChargerServiceState chargerServiceState, CtInfoBoxDto result, string errorMessage = "")
		{
			return new BleServiceResult<CtInfoBoxDto>() { Result = result, State = chargerServiceState, ErrorMessage = errorMessage };
		}

		/// <summary>
		/// An authorization-failure message swaps the state for AUTHORIZATION_FAILED, keeps the
		/// payload and leaves HasErrors false. The IWallboxDto overload below applies the same
		/// rule.
		/// </summary>
		internal static BleServiceResult<NetworkWallboxDto> GetResult(ChargerServiceState chargerServiceState, NetworkWallboxDto result, string errorMessage = "")
		{
			if (errorMessage == StatusCode.AUTHORIZATION_FAILED.ToString())
				return new BleServiceResult<NetworkWallboxDto>() { Result = result, State = ChargerServiceState.AUTHORIZATION_FAILED, ErrorMessage = errorMessage };

			return new BleServiceResult<NetworkWallboxDto>() { Result = result, State = chargerServiceState, ErrorMessage = errorMessage };
		}

		internal static BleServiceResult<IWallboxDto> GetResult(ChargerServiceState chargerServiceState, IWallboxDto result, string errorMessage = "")
		{
			if (errorMessage == StatusCode.AUTHORIZATION_FAILED.ToString())
				return new BleServiceResult<IWallboxDto>() { Result = result, State = ChargerServiceState.AUTHORIZATION_FAILED, ErrorMessage = errorMessage };

			return new BleServiceResult<IWallboxDto>() { Result = result, State = chargerServiceState, ErrorMessage = errorMessage };
		}

		internal static BleServiceResult<ChargeSessionDto> GetResult(ChargerServiceState chargerServiceState, ChargeSessionDto result, string errorMessage = "")
		{
			return new BleServiceResult<ChargeSessionDto>() { Result = result, State = chargerServiceState, ErrorMessage = errorMessage };
		}

		/// <summary>
		/// Public and named separately from the GetResult overloads, unlike the other factories.
		/// </summary>
		public static BleServiceResult<IntResultDto> GetIntResult(ChargerServiceState chargerServiceState, IntResultDto result, string errorMessage = "")
		{
			return new BleServiceResult<IntResultDto>() { Result = result, State = chargerServiceState, ErrorMessage = errorMessage };
		}

		internal static BleServiceResult<NetworkDeviceStateDto> GetResult(ChargerServiceState chargerServiceState, NetworkDeviceStateDto result, string errorMessage = "")
		{
			return new BleServiceResult<NetworkDeviceStateDto>() { Result = result, State = chargerServiceState, ErrorMessage = errorMessage };
		}

		internal static BleServiceResult<List<ScheduleDto>> GetResult(ChargerServiceState chargerServiceState, List<ScheduleDto> result, string errorMessage = "")
		{
			return new BleServiceResult<List<ScheduleDto>>() { Result = result, State = chargerServiceState, ErrorMessage = errorMessage };
		}

		/// <summary>
		/// Covers every EvseStateDto subtype. A scheduling-not-set message turns the state into
		/// NO_SCHEDULE while keeping the payload.
		/// </summary>
		internal static BleServiceResult<T> GetResult<T>(ChargerServiceState chargerServiceState, T result, string errorMessage = "") where T : EvseStateDto
		{
			if (errorMessage == StatusCode.SCHEDULING_NOT_SET.ToString())
				return new BleServiceResult<T>() { Result = result, State = ChargerServiceState.NO_SCHEDULE, ErrorMessage = errorMessage };

			return new BleServiceResult<T>() { Result = result, State = chargerServiceState, ErrorMessage = errorMessage };
		}

		internal static BleServiceResult<OcppStateDto> GetResult(ChargerServiceState chargerServiceState, OcppStateDto result, string errorMessage = "")
		{
			return new BleServiceResult<OcppStateDto>() { Result = result, State = chargerServiceState, ErrorMessage = errorMessage };
		}

		internal static BleServiceResult<WifiStateDto> GetResult(ChargerServiceState chargerServiceState, WifiStateDto result, string errorMessage = "")
		{
			return new BleServiceResult<WifiStateDto>() { Result = result, State = chargerServiceState, ErrorMessage = errorMessage };
		}

		/// <summary>
		/// The only payload factory that lets the caller set HasErrors directly; it defaults to
		/// false.
		/// </summary>
		internal static BleServiceResult<List<WifiResultDto>> GetResult(ChargerServiceState chargerServiceState, List<WifiResultDto> result, string errorMessage = "", bool hasError = false)
		{
			return new BleServiceResult<List<WifiResultDto>>() { Result = result, State = chargerServiceState, ErrorMessage = errorMessage, HasErrors = hasError };
		}
	}
}
