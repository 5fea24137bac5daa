namespace TelnoRen.Model.Report;

/// <summary>
/// Unit conversions for sizing pictures against worksheet cells.
/// </summary>
internal static class ExcelHelper
{
    // Worksheet row heights are in points (1/72 inch); pictures are sized in pixels at 96 DPI.
    private const double PixelsPerPoint = 96.0 / 72.0;

    /// <summary>
    /// Converts a row height in points to pixels, e.g. the default 15 pt row is 20 px.
    /// </summary>
    public static double RowHeight2Pixel(double rowHeightPoints)
    {
        return rowHeightPoints * PixelsPerPoint;
    }
}
