namespace MelraLin.MotionCatalyst.DomainModel
{
    /// <summary>
    /// Origin of a take. CreatedLocal is 0 and the default.
    /// </summary>
    public enum TakeTypeEnum
    {
        CreatedLocal,
        ImportedFromTake,
        ImportedVideo,
        ImportedFromWebsite,
        ImportedFromV1,
        ImportedFromJC,
        // A take calculated from other takes (110 Entries/AnalysisEntryPelviRa).
        Derived = 6,
        // Origins the newer 077 code sets (stored as their number, so appended with explicit values).
        // A take downloaded as session content (077 Persistence/Export TakeExportMapper: export source Session).
        DLC = 7,
        // A take imported from an export whose source is not a session (TakeExportMapper.ToEntity).
        CLM = 8,
        // A video file the user imported on this device (077 PersistenceModel.ImportVideoToDatabaseAsync).
        Local = 9,
        // A take put in the library (077 VideoClipImporter.ImportJCVideoAsync).
        Library = 10,
        // A session take (077 VideoClipImporter.ImportV1VideoAsync).
        Session = 11,
        // A take holding only video (077 TakeLoadModel).
        Video = 12,
        // A take auto-imported for learning (077 Import/AutoImport/AutoImportService).
        Learning = 13,
        // A demo take, shown read-only (021 Analysis/ViewPortStatusPanelVM); set by no importer.
        Demo = 14,
        // A temporary take of an import that is not kept (071 Menu/MainMenuVM does not change view for it); set by no importer.
        TemTempTake = 15,
    }
}
