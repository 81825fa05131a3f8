/*
 * Assigns a fixed integer code to each failure a service response can report, grouped into bands:
 * lookups and rule checks from 1, a server error at 101, model validation from 200, change
 * application at 301 and 302, remote commands and device replies from 310 and 350, and eco mode at
 * 400. Every value is set explicitly rather than by position, so inserting or reordering members
 * leaves existing codes unchanged. Later members reuse some codes under other names and add
 * further codes inside the earlier bands.
 */
namespace prilalin.lorremex.common.Constants
{
    public enum ServiceResponseErrorStatus
    {
        /// <summary>
        /// Numbering starts at 1, which keeps 0, the default of an unset field of this type, apart
        /// from every named error.
        /// </summary>
        NoNetworkFound = 1,
        NoWallBoxFound = 2,
        NoRfidFound = 3,
        NoUserFound = 4,
        NoRfidsInNetworkFound = 5,
        NoRfidsFound = 6,
        NoUserRfidInNetworkFound = 7,
        RfidAssetDeleteFail = 8,
        NetworkRfidRelationDeleteFail = 9,
        UserRfidRelationDeleteFail = 10,
        WallBoxRfidRelationDeleteFail = 11,
        NoWallboxRfidRelation = 12,
        InvalidWallBoxDeviceProfile = 13,
        NoNetworkAdminsFound = 14,
        NoInternetConnection = 15,
        FailedToFetch = 16,
        InvalidDeviceProfileQuery = 17,
        UnableToChangeAssociatedUserWhenRfidInMoreThanOneNetwork = 18,
        RfidCreationFailedUserAlreadyHasRfidForNetwork = 19,
        NoWallBoxInNetworkFound = 20,
        WallBoxInMoreThanOneNetwork = 21,
        CantDeleteLastAdminFromNetwork = 22,
        NetworkHasWallboxes = 23,
        NetworkMembersDeleteFail = 24,
        
        //Network errors
        InvalidRole = 25,

        /// <summary>
        /// Codes 26 to 82 keep counting on from the network errors without gaps, and 83 to 86 are
        /// declared further down.
        /// </summary>
        CannotAddBaseUserWithoutAtLeastOneWallbox = 26,
        NetworkIsInMaintenance = 27, 
        UserIsAlreadyInNetwork = 28,
        CantDeleteLastMemberFromNetwork = 29,
        UserIsNotAMemberOfTheNetwork = 30,
        NoUserChargeTransactionsFound = 31,
        BucketNetworkNotFound = 32,
        NetworkWasDeleted = 33,
        DeviceIsInBucketNetwork = 34,
        WallBoxDoesntBelongToUserInNetwork = 35,
        WallBoxIsNotActive = 36,
        NoCountryFound = 37,
        NoCountriesFound = 38,
        NoDeviceProfileFound = 39,
        NoNetworkInMaintenanceFound = 40,
        NetworkInMaintenanceDeleteFailed = 41,
        NoWallBoxInMaintenanceFound = 42,
        CannotPutWallBoxInMaintenance = 43,
        NetworkInMaintenanceDoesNotBelongToUser = 44,
        WallBoxInMaintenanceDoesNotBelongToUser = 45,
        CpoNameAlreadyExist = 46,
        CpoNotFound = 47,
        NoOtaConfigurationFound = 48,
        WallBoxIsNotUpdatedManually = 49,
        WallBoxIsInCpoWithoutValidOtaProfile = 50,
        WallBoxNotInCpoWithoutValidOtaProfile = 51,
        NoPrilalinOtasFound = 52,
        NoWallBoxSharedAttributesFound = 53,
        NoFirmwarePackageFound = 54,
        NoSoftwarePackageFound = 55,
        InvalidOtaPairDeviceProfileForDevice = 56,
        FailedToPushOtaUpdateToWallBox = 57,
        UserAlreadyExists = 58,
        NoUserClaimFoundOnIdentity = 59,
        NoUserFoundOnIdentity = 60,
        CannotPutUserOnThingsBoard = 61,
        WallBoxAlreadyExists = 62,
        WallBoxDoesNotBelongToUser = 63,
        UserIsNotAdminOfNetwork = 64,
        WallBoxIsNotCharging = 65,
        FailedToCreateUserOnIdentity = 66,
        FailedToCreateUserClaimsOnIdentity = 67,
        UserAlreadyExistsOnIdentity = 68,
        RfidAlreadyExists = 69,
        NoWallBoxServerAttributesFound = 70,
        NoWallBoxClientAttributesFound = 71,
        NetworkHasWallboxesWithOcpp = 72,
        EcoModeEnabledAndSchedulingCharging = 73,
        EcoSchedulesNotFound = 74,
        EcoSchedulesDeleteError = 75,
        EcoSchedulesCantSetError = 76,
        ThereAreWallboxesInEcoModeError = 77,
        CannotPlayOrPauseOutsideRangeWhenEcoSchedule = 78,
        EcoSchedulesNotValid = 79,
        EcoModeTypeCannotBeSelected = 80,
        NetworkTimeZoneNotSet = 81,
        CannotRemoveWbWithEcoModeEnabled = 82,

        //Service errors
        ServerError = 101,

        //Model Validation errors
        InvalidRfid = 200,
        /// <summary>
        /// Validation codes run from 200 to 230 in one sequence, with network fields first, user
        /// fields from 212 and account fields from 217.
        /// </summary>
        InvalidNetwork = 201,
        InvalidContract = 202,
        NetworkAddressCannotBeEmpty = 203,
        NetworkCityCannotBeEmpty = 204,
        NetworkCountryCannotBeEmpty = 205,
        NetworkZipCodeCannotBeEmpty = 206,
        NetworkZipCodeMustBeInRange = 207,
        NetworkPowerMustBeInRange = 208,
        NetworkMustBeSinglePhaseForArera = 209,
        InvalidNetworkCountry = 210,
        InvalidNetworkZipCode = 211,

        InvalidUser = 212,
        UserCountryCannotBeEmpty = 213,
        InvalidUserZipCode = 214,
        UserZipCodeCannotBeEmpty = 215,
        UserZipCodeMustBeInRange = 216,

        InvalidCpo = 217,
        InvalidStmVersion = 218,
        InvalidEsp32Version = 219,
        InvalidEmail = 220,
        InvalidPassword = 221,
        PasswordTooWeak = 222,
        InvalidName = 223,
        InvalidSurname = 224,
        InvalidZIPCode = 225,
        InvalidZIPCodeLength = 226,
        InvalidCountry = 227,
        InvalidZIPCodeForCountry = 228,
        InvalidPhoneNumber = 229,
        InvalidDevicePower = 230,

        /// <summary>
        /// 301 and 302 sit on their own between the validation band and the remote command band.
        /// </summary>
        DeviceHasNotApplyChanges = 301,
        CannotApplyChanges = 302,

        //remote start & stop service errors
        UserNotFound = 310,
        /// <summary>
        /// 310 to 314 cover remote start and stop, and 315 to 318 are added to this band near the
        /// end of the type.
        /// </summary>
        UserNotAuthorizedToSendCommand = 311,
        CannotStartChargeWhenSessionAlreadyExists = 312,
        Timeout = 313,
        DeviceNotReachable = 314,

        /// <summary>
        /// This band starts with ErrorNone at 350 and skips 351, so a reply carrying 351 has no
        /// name here.
        /// </summary>
        ErrorNone = 350,                              
        ErrorProtocolError = 352,                     
        ErrorCmdNotManagedWithOCPP = 353,              
        ErrorAlreadyUnlocked = 354,                    
        ErrorChargeSessionOngoing = 355,              
        ErrorWrongUserID = 356,                        
        ErrorWrongSessionID = 357,                   
        ErrorGeneralError = 358,
        ErrorNoOngoingSession = 359,                //unlockcharger
        ErrorModuleCommunicationError = 360,
        ErrorStorageWriteError = 361,
        ErrorAnotherRemotCommandIsExecuting = 362,
        ErrorMissingOperatingModeConfiguration = 363,
        ErrorErrorInvalidParameter = 364,
        ErrorSystemCallFailed = 365,
        ErrorUnsupportedByIEC61851Mode2 = 366,
        ErrorExternalSlaveCharging = 367,

        /// <summary>
        /// 400 is the only code in its band.
        /// </summary>
        EcoModeNotActiveInNetwork = 400,
        // Names the app uses for the codes above
        WbNotFound = NoWallBoxFound,
        /// <summary>
        /// Each alias equals an earlier member, so WbNotFound is 2 and the Fw aliases are 54, 55
        /// and 52; comparisons treat both names as one value, and converting such a value to text
        /// may give either name.
        /// </summary>
        FwFirmwareNotFoundOrNotEnabled = NoFirmwarePackageFound,
        FwSoftwareNotFoundOrNotEnabled = NoSoftwarePackageFound,
        FwOtaNotFoundOrNotEnabled = NoPrilalinOtasFound,
        NotFoundDeviceProfile = NoDeviceProfileFound,
        BucketUnprocessableEntity = DeviceIsInBucketNetwork,
        /// <summary>
        /// 83 and 84 extend the 1 to 82 sequence, placed here among the aliases rather than in
        /// numeric order.
        /// </summary>
        EvseNotFilledErr = 83,
        DeviceNotPairableErr = 84,
        OfflineOcppDisabled = 315,
        InvalidSchedule = 316,
        EvseIsChargingCannotUpdateSchedule = 317,
        EvseIsChargingCannotUpdate = 318,
        /// <summary>
        /// ObjectNotExist is 4 and UserAlreadyInNetwork is 28, the same codes as NoUserFound and
        /// UserIsAlreadyInNetwork.
        /// </summary>
        ObjectNotExist = NoUserFound,
        UserAlreadyInNetwork = UserIsAlreadyInNetwork,
        /// <summary>
        /// 85 and 86 continue the lookup band after 84.
        /// </summary>
        CannotDeleteYourselfFromNetwork = 85,
        CannotDeleteYourselfFromWallbox = 86,
    }
}
