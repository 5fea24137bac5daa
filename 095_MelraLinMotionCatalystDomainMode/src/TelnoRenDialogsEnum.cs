namespace MelraLin.MotionCatalyst.DomainModel
{
    /// <summary>
    /// Identifies which dialog to open. Members have implicit values from 0 in declaration order,
    /// so inserting one mid-list renumbers all later members.
    /// </summary>
    public enum TelnoRenDialogsEnum
    {
        EndSession,
        License,
        DebugViewer,
        UserChoice,
        LightingControlConfiguration,
        SensorPlateConfiguration,
        FileBrowser,
        NewVersionAvailable,
        Info,
        Warning,
        Error,
        Question,
        PleaseWait,
        BrowseDirectory,
        ChooseNewStudentOrGroup,
        CreateOrEditStudent,
        CreateOrEditGroup,
        SelectStudentOrGroup,
        SelectRecordingsToImport,
        ProcessImportRecordings,
        SelectStudentImportRecordings,
        KeyMetricsMissing,
        ExportDataDialog,
        BodyweightDialog,
        DataSharingConsent,
        PromoteDownloadableRecording,
        OnboardingGuide,
        Privacy,
        // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
        GenericError = Error,
        // Names of 071 DialogsVM (QuestionDialog where 021 writes Question) and 110 State/WorkModel
        // (blocking-task dialogs). ToString may print an alias.
        QuestionDialog = Question,
        MessageDialog = Info,
        SynchronizeDialog = PleaseWait,
        ImportProgressDialog = ProcessImportRecordings,
        // Sensor plate calibration outcome dialogs (110 Notifications/CalibrationNotificationForcePlate).
        CalibrationSensorPlateSucceeded = Privacy + 1,
        CalibrationSensorPlateFailedRetry,
        // 077 Capture/CanStartBufferingService and TakeLoadModel: OK-only message boxes (aliases).
        LaunchMonitorLicenseDialog = Error,
        CheckStudentDialog = Warning,
        OpenFailed = Error,
    }
}
