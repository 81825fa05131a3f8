namespace prilalin.lorremex.common.MessagesCenter
{
    /// <summary>
    /// Undefined is the implicit zero default; append new members so stored values keep their
    /// meaning.
    /// </summary>
    public enum BleMessages
    {
        Undefined,
        Connect,
        Error,
        Connected,
        NotFound,
        Disconnected,
        Disconnect,
        Abort,
        /// <summary>
        /// Most requests are paired with a Done member sent on completion.
        /// </summary>
        ReadConfigurationDone,
        WriteParameters,
        WriteConfigurationDone,
        Ota,
        OperationNotAvailableNow,
        OtaProgression,
        ReadParameters,
        Unlocked,
        Unlock,
        ReadLastChargeSessionStartTime,
        ReadLastChargeSessionDone,
        WriteDayAccesTimeSlotsDone,
        WriteDayAccesTimeSlots,
        ReadDayAccesTimeSlotsDone,
        ReadDayAccesTimeSlots,
        ReadEvseState,
        ReadEvseStateDone,
        NeedFwUpdate,
        FwCheck,
        WriteTimestampWithOffset,
        ReadWifiState,
        ReadWifiStateDone,
        WaitingForReboot,
        WaitingForInstallFw,
        ScanWifi,
        ScanWifiDone,
        WriteTimestampWithOffsetDone,
        ReadFwVersion,
        ReadOcppState,
        ReadOcppStateDone,
        ReadFwVersionDone,
        SetSSModeConfig,
        SetMModeConfig,
        SetSModeConfig,
        SetSDModeConfig,
        ReadCtInfoBoxDone,
        ReadCtInfoBox,
        ErrorWrongUserID,
        ReadServerLink,
        WriteServerLink,
        WriteTbToken,
        /// <summary>
        /// These errors are specific to the Chargy product.
        /// </summary>
        ErrorChargySccLimitOutOfRange,
        ErrorChargyLayoutNotSupported,
        Stop,
        Play,
        ReadEvseStateVerboseDone,
        WriteExternallyManagedMode,
        WriteOperatingModeDone,
        SetThreePhaseAutoSwitchDone,
        SetSupplyGridCurrentExtendedRangeSensorDone,
        WriteDryContactModeDone,
        WriteConfigurationOcppDone,
        WriteParametersWithSettingsDone,
        SetDoubleThingsboardTokensDone,        
        ReadNetworkDeviceStateDone,
        GetMaxRechargePowerDone,
        WriteMaxRechargePowerDone,
        WriteScenarioAsyncDone,
    }

    /// <summary>
    /// Keys for error texts sent with Ble error messages.
    /// </summary>
    public enum BleDescriptions
    {
        BleError,
        BleErrorWrongUserID,
        BleErrorMeterPowerNotManaged
    }
}
