/*
 * Supplies an export dialog model whose option flags start in one preset: raw data export chosen,
 * recording export off, take file chosen, key metrics enabled but unchecked, and no file type
 * picked. The flags are plain auto-properties, so changing one never updates another, and no
 * export is performed.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.WpfFramework.VM;
using TelnoRen.Licensing;
using TelnoRen.ViewModel.Interfaces.Dialogs;

namespace TelnoRen.ViewModel.Design.Dialogs;

public sealed class ExportDataDialogDesignVM : ViewModelDialogBase, IExportDataDialogVM
{
    public ExportDataDialogDesignVM() : base()
    {
        IsExportRecordingChecked = false;
        IsExportRawDataChecked = true;
        IsRecordingTakeFileChecked = true;
        IsRecordingVideoOnlyChecked = false;
        IsDataOptionRawDataChecked = false;
        IsDataOptionKeyMetricsEnabled = true;
        IsDataOptionKeyMetricsChecked = false;
        IsDataOptionPressureDataChecked = false;
        // Copied once from the key metrics flag set above, so grouping starts disabled (false).
        // Later changes to that flag do not re-enable it.
        IsGroupKeyMetricsOneFileEnabled = this.IsDataOptionKeyMetricsChecked;
        IsGroupKeyMetricsOneFileChecked = false;
        IsFileTypeTsvChecked = false;
        IsFileTypeXlsxChecked = false;
        ProductName = "Motion Catalyst";
        ExportCommand = null;
    }

    public bool IsExportRecordingChecked { get; set; }
    public bool IsExportRawDataChecked { get; set; }
    public bool IsRecordingTakeFileChecked { get; set; }
    public bool IsRecordingVideoOnlyChecked { get; set; }
    public bool IsDataOptionRawDataChecked { get; set; }
    public bool IsDataOptionKeyMetricsEnabled { get; set; }
    public bool IsDataOptionKeyMetricsChecked { get; set; }
    public bool IsDataOptionPressureDataChecked { get; set; }
    public bool IsGroupKeyMetricsOneFileEnabled { get; set; }
    public bool IsGroupKeyMetricsOneFileChecked { get; set; }
    public bool IsFileTypeTsvChecked { get; set; }
    public bool IsFileTypeXlsxChecked { get; set; }
    public string ProductName { get; }
    public ICommand ExportCommand { get; }

    public event Action StartExportAction;

    /// <summary>
    /// Completes at once without using exportPath, and StartExportAction is never raised.
    /// </summary>
    public Task HandleExport(string exportPath)
    {
        return Task.CompletedTask;
    }
}
