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
        // 021 Dialogs/DialogsVM (the current dialog service): its names for the members above (aliases),
        // then the two kinds the interfaces' TelnoRen.ViewModel.Interfaces.TelnoRenDialogsEnum adds (new).
        WarningMessage = Warning,
        InfoMessage = Info,
        ErrorMessage = Error,
        FileUiDialog = FileBrowser,
        BrowseDirectoryDialog = BrowseDirectory,
        ExportData = ExportDataDialog,
        Bodyweight = BodyweightDialog,
        DataSharingConsentDialog = DataSharingConsent,
        DownloadableContentDialog = PromoteDownloadableRecording,
        PrivacyDialog = Privacy,
        Library = CalibrationSensorPlateFailedRetry + 1,
        Capture,
        // 071 Dialogs/LessonPreviewDialogVM: error message box when the saved file's folder cannot be opened (alias).
        OpenSettingsFolderError = Error,
        // 021 Settings/Hardware/DeviceLayoutComponentDetectionVM, 071 Windows/DebugViewer/StressTestingVM: OK-only error
        // message boxes; 071 TelnoRenVM: the license dialog (aliases).
        TelnoRenFeatureNotAvailable = Error,
        DebugCaptureFailed = Error,
        LicenseInformation = License,
        // 071 General/TakeVM: the plain OK message box it reports a failed raw data export in (alias).
        GenericMessage = MessageDialog,
        // 071 Library/ExplorerMenuVM: OK box refusing to delete the active user; 071 Users/SelectStudentOrGroupVM: OK box
        // for a failed delete (aliases).
        CannotDeleteActiveStudent = Warning,
        InformationErrorDialog = Error,
    }
}
