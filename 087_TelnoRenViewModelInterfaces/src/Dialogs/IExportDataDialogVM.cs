/*
 * Export dialog state held as checkbox bools, grouped into what to export, recording format, data
 * options, key-metrics grouping and file type. IsDataOptionKeyMetricsEnabled is getter-only, while
 * the grouping's enabled flag is writable. StartExportAction is declared for subscribers.
 * HandleExport takes the target path asynchronously, and ExportCommand is the bindable entry
 * point.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Dialogs;

public interface IExportDataDialogVM
{
    event Action StartExportAction;

    bool IsExportRecordingChecked { get; set; }
    bool IsExportRawDataChecked { get; set; }

    bool IsRecordingTakeFileChecked { get; set; }
    bool IsRecordingVideoOnlyChecked { get; set; }

    bool IsDataOptionRawDataChecked { get; set; }
    bool IsDataOptionKeyMetricsEnabled { get; }
    bool IsDataOptionKeyMetricsChecked { get; set; }
    bool IsDataOptionPressureDataChecked { get; set; }

    bool IsGroupKeyMetricsOneFileEnabled { get; set; }
    bool IsGroupKeyMetricsOneFileChecked { get; set; }

    bool IsFileTypeTsvChecked { get; set; }
    bool IsFileTypeXlsxChecked { get; set; }

    string ProductName { get; }

    Task HandleExport(string exportPath);

    ICommand ExportCommand { get; }
}
