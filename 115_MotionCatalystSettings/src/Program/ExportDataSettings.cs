/*
 * Holds the export screen's checkbox states so they carry over between runs; GeneralSettings
 * creates one for its ExportData property, and the constructor sets the first-run values.
 */
namespace MotionCatalyst.Settings.Program;

/// <summary>
/// Persists export data toggle state between application runs
/// via the shared <c>General.Settings</c> file.
/// </summary>
public sealed class ExportDataSettings
{
    public ExportDataSettings()
    {
        // Defaults turn on recording export with the take file, raw data and key metrics, and TSV
        // as the file type; raw-data export, video only, pressure data, grouping key metrics and
        // XLSX start off.
        ExportRecordingChecked = true;
        ExportRawDataChecked = false;
        RecordingTakeFileChecked = true;
        RecordingVideoOnlyChecked = false;
        DataOptionRawDataChecked = true;
        DataOptionKeyMetricsChecked = true;
        DataOptionPressureDataChecked = false;
        GroupKeyMetricsOneFileChecked = false;
        FileTypeTsvChecked = true;
        FileTypeXlsxChecked = false;
    }

    public bool ExportRecordingChecked { get; set; }
    public bool ExportRawDataChecked { get; set; }
    public bool RecordingTakeFileChecked { get; set; }
    public bool RecordingVideoOnlyChecked { get; set; }
    public bool DataOptionRawDataChecked { get; set; }
    public bool DataOptionKeyMetricsChecked { get; set; }
    public bool DataOptionPressureDataChecked { get; set; }
    public bool GroupKeyMetricsOneFileChecked { get; set; }
    public bool FileTypeTsvChecked { get; set; }
    public bool FileTypeXlsxChecked { get; set; }
}
