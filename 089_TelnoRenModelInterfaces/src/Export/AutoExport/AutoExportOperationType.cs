/*
 * Kinds of operation that an auto-export history entry can record.
 */
namespace TelnoRen.Model.Interfaces.Export.AutoExport;

public enum AutoExportOperationType
{
    None,
    ExportTake,
    ExportRawData,
    ImportTake
}
