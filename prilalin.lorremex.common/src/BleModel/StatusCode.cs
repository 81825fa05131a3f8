/*
 * Status codes a command reply carries. The known codes run from 0x1001 upward, and each has up to
 * three names of equal value. The names from 0x2001 upward form a separate range. A code read off
 * the wire and cast to this enum compares equal to every alias of its value. For example, 0x1003
 * equals ErrorInvalidParameter, INVALIDPARAM and InvalidParameter at once, and ToString may return
 * any of these names.
 */
namespace prilalin.lorremex.common.BleModel
{
    public enum StatusCode
    {
        /// <summary>
        /// Success is 0, so an unset StatusCode reads as success.
        /// </summary>
        Success = 0x0000,

        ErrorProtocolError = 0x1001,

        ErrorInvalidCrc = 0x1002,

        ErrorInvalidParameter = 0x1003,

        ErrorUnsupportedCommand = 0x1004,

        ErrorFailedToRetrieveData = 0x1005,

        ErrorStorageWriteError = 0x1006,

        ErrorStorageReadError = 0x1007,

        ErrorTimeout = 0x1008,

        ErrorSystemCallFailed = 0x1009,

        ErrorGeneralError = 0x100a,

        ErrorModuleCommunicationError = 0x100b,

        ErrorDataIsReadOnly = 0x100c,

        ErrorTooManyArguments = 0x100d,

        ErrorChargeSessionOngoing = 0x100e,

        ErrorWrongUserID = 0x100f,

        ErrorAlreadyUnlocked = 0x1010,

        ErrorPendingSoftwareVersion = 0x1011,

        ErrorUnsupportedAppVersion = 0x1012,

        ErrorCmdNotManagedWithOCPP = 0x1013,

        ErrorMissingOperatingModeConfiguration = 0x1014,

        ErrorCmdNotManagedWithCurrentOperatingMode = 0x1015,

        ErrorMasterAlreadyPresent = 0x1016,

        ErrorExternalSlaveCharging = 0x1017,

        ErrorUnsupportedByIEC61851Mode2 = 0x1018,

        ErrorWrongSessionID = 0x1019,

        ErrorNoOngoingSession = 0x1020,

        /// <summary>
        /// The values go from 0x1019 straight to 0x1020; a cast of 0x101A to 0x101F gives an
        /// unnamed value whose ToString is the number.
        /// </summary>
        ErrorExecutingRemoteCommand = 0x1021,

        // Short protocol names used by the vellevo codec, with the same values.
        PROTOCOLERR = ErrorProtocolError,
        WRONGCRC = ErrorInvalidCrc,
        INVALIDPARAM = ErrorInvalidParameter,
        UNSUPPORTED = ErrorUnsupportedCommand,
        NOTRETRIEVED = ErrorFailedToRetrieveData,
        NOTSAVED = ErrorStorageWriteError,
        NOTLOADED = ErrorStorageReadError,
        TIMEOUT = ErrorTimeout,
        SYSTEMCALLERR = ErrorSystemCallFailed,
        GENERIC_FAILURE = ErrorGeneralError,
        INTERMODERR = ErrorModuleCommunicationError,
        READONLY = ErrorDataIsReadOnly,
        TOOMANYARGS = ErrorTooManyArguments,
        ONGOINGCHARGE = ErrorChargeSessionOngoing,
        USRIDNOTACK = ErrorWrongUserID,
        NOTLOCKEDYET = ErrorAlreadyUnlocked,
        /// <summary>
        /// BUSY shares its value with ErrorPendingSoftwareVersion, so either name matches a reply
        /// of 0x1011.
        /// </summary>
        BUSY = ErrorPendingSoftwareVersion,
        APPOUTDATED = ErrorUnsupportedAppVersion,
        OCPPDISABLED = ErrorCmdNotManagedWithOCPP,
        MODENOTCONF = ErrorMissingOperatingModeConfiguration,
        INVALIDMODE = ErrorCmdNotManagedWithCurrentOperatingMode,
        MASTERFOUND = ErrorMasterAlreadyPresent,
        EXTSLAVECH = ErrorExternalSlaveCharging,
        UNSUPPORTEDMODE2 = ErrorUnsupportedByIEC61851Mode2,
        SESSIONIDNOACK = ErrorWrongSessionID,
        NOPENDINGCHARGE = ErrorNoOngoingSession,
        REMOTECOMRUNNING = ErrorExecutingRemoteCommand,
        // Names the BLE layer uses for the codes above.
        InvalidParameter = ErrorInvalidParameter,
        NotSupported = ErrorUnsupportedCommand,
        CommandTimeout = ErrorTimeout,
        // Names the BLE layer compares with or sends as text whose wire value is not known; they
        // are kept apart from the codes above so that none of them matches a known status.
        FAIL_PAYLOAD_DATA_IS_INCOMPLETE = 0x2001,
        /// <summary>
        /// These values lie outside the 0x1000 range, so a cast wire code in that range never
        /// equals one of these names.
        /// </summary>
        OCPP_NOT_SUPPORTED = 0x2002,
        FAIL_NOT_BOOTED_WRONG_ARG = 0x2003,
        NotAllowedState = 0x2004,
        CommandFailedWithoutReinit = 0x2005,
        ChargingFSMNotInRightState = 0x2006,
        ChargingFSMResumeTimeout = 0x2007,
        ProtocolVersionMismatch = 0x2008,
        CommandFailed = 0x2009,
        /// <summary>
        /// The Wi-Fi, update, authorization and scheduling names take the 0x2100 block.
        /// </summary>
        WIFI_SCAN_FAILED = 0x2101,
        WIFI_AVAILABLE_SCAN_FAILED = 0x2102,
        UPDATE_FAILED = 0x2103,
        AUTHORIZATION_FAILED = 0x2104,
        SCHEDULING_NOT_SET = 0x2105,
    }
}
