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
    }
}
