namespace MotionCatalyst.Settings.Program;

/// <summary>
/// Auto-export configuration saved to <c>General.Settings</c> (no separate JSON file). Take files and
/// raw-data tab-separated files have distinct rules.
/// </summary>
[Serializable]
public sealed class AutoExportSettings
{
    /// <summary>
    /// When <c>true</c>, each saved take triggers an auto-export of the selected take artifact set
    /// (recording, video only, or custom-selected recording artifacts). Defaults to <c>false</c> so existing
    /// installs pick up no-op behavior on first launch.
    /// </summary>
    public bool AutoExportTakeFilesEnabled { get; set; }

    /// <summary>
    /// When <c>true</c>, each saved take exports raw-data TSV artifacts (Raw Data / Key Metrics /
    /// Pressure Data per the saved RawData* toggles) to <see cref="RawDataExportFolderPath"/>.
    /// </summary>
    public bool AutoExportRawDataEnabled { get; set; }

    /// <summary>
    /// Export folder path for take-file auto-export. Empty (default) means "use the
    /// Records folder at runtime".
    /// </summary>
    public string TakeExportFolderPath { get; set; } = string.Empty;

    /// <summary>
    /// Target root folder for raw-data TSV exports. Kept separately because raw-data exports
    /// typically belong in a different destination than the take's media artifacts. Same Records fallback as
    /// <see cref="TakeExportFolderPath"/> — empty resolves to Records at export time.
    /// </summary>
    public string RawDataExportFolderPath { get; set; } = string.Empty;

    /// <summary>
    /// How the take export subfolder is derived for the selected root folder.
    /// </summary>
    public AutoExportSubfolderOption TakeExportSubfolderOption { get; set; } = AutoExportSubfolderOption.None;

    /// <summary>
    /// Same axis as <see cref="TakeExportSubfolderOption"/> but for the raw-data export target.
    /// Defaults to grouping by recording name.
    /// </summary>
    public AutoExportSubfolderOption RawDataExportSubfolderOption { get; set; } = AutoExportSubfolderOption.ByRecordingName;

    // Raw-data tab settings persistence. Mirrors the existing export screen option
    // names (Raw Data / Key Metrics / Pressure Data / Group Key Metrics in One File).
    public bool RawDataOptionRawDataChecked { get; set; } = true;
    /// <summary>
    /// Key metrics default on, like raw data above, matching DataOptionKeyMetricsChecked in
    /// ExportDataSettings. The auto-export copy is a separate property, so the two screens never
    /// share state.
    /// </summary>
    public bool RawDataOptionKeyMetricsChecked { get; set; } = true;
    /// <summary>
    /// Pressure data defaults off, matching DataOptionPressureDataChecked in ExportDataSettings.
    /// Properties without an initializer stay false when their element is missing from
    /// General.Settings.
    /// </summary>
    public bool RawDataOptionPressureDataChecked { get; set; }
    /// <summary>
    /// Grouping key metrics into one file defaults off, matching GroupKeyMetricsOneFileChecked in
    /// ExportDataSettings. Its element name differs from that property, so the values are persisted
    /// independently.
    /// </summary>
    public bool RawDataOptionGroupKeyMetricsChecked { get; set; }
    /// <summary>
    /// Opt-in to copying recorded video files into the raw-data auto-export destination.
    /// Default off; enabling it makes raw-data auto-export potentially very large.
    /// </summary>
    public bool RawDataOptionIncludeVideoChecked { get; set; }

    // Auto-import configuration saved to General.Settings. Defaults are off /
    // empty / safe-default so older installs see no-op behavior on first launch.

    /// <summary>
    /// When <c>true</c>, MotionCatalyst watches <see cref="ImportWatchFolderPath"/> (recursively, when
    /// <see cref="ImportIncludeSubfolders"/>) for newly written <c>.take</c> files. Defaults to <c>false</c> so the watcher
    /// stays inert until the user explicitly opts in.
    /// </summary>
    public bool AutoImportEnabled { get; set; }

    /// <summary>
    /// Watch folder root. Empty (default) keeps the watcher a no-op even when
    /// <see cref="AutoImportEnabled"/> is set accidentally.
    /// </summary>
    public string ImportWatchFolderPath { get; set; } = string.Empty;

    /// <summary>
    /// Shows a notification on each successful intake. When
    /// <c>false</c> the import still happens silently.
    /// </summary>
    public bool ShowImportNotifications { get; set; } = true;

    /// <summary>
    /// When <c>true</c>, the watcher recurses into subfolders under the watched root. Defaults to
    /// <c>false</c> to avoid surprise imports from a deep folder tree on first opt-in.
    /// </summary>
    public bool ImportIncludeSubfolders { get; set; }

    /// <summary>
    /// When <c>true</c>, files already sitting in the watch folder at launch time are imported too.
    /// Defaults to <c>false</c> so an opt-in doesn't silently absorb a backlog.
    /// </summary>
    public bool ImportExistingFiles { get; set; }

    /// <summary>
    /// Post-import action for auto-import. Defaults to moving the file to the Imported folder.
    /// </summary>
    public PostImportAction PostImportAction { get; set; } = PostImportAction.MoveToImportedFolder;
}
