namespace TelnoRen.Model.Export.RawData;

/// <summary>
/// Version enum for TSV export format
/// </summary>
public enum TsvExportVersionEnum
{
    /// <summary>
    /// Version 1: Device metadata + force plate data with time column
    /// </summary>
    V1 = 1
}
